// Thread1.cs names this WPF namespace in a using directive; nothing in it is used.
namespace System.Windows.Controls
{
}
