/*
 * Lets a view model learn through ViewClosing that the settings view is closing.
 */
using System;

namespace TwoGSMModems.ViewModels
{
    interface ISettingsView
    {
        event Action ViewClosing;
    }
}
