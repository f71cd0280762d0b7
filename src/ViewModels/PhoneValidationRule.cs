/*
 * WPF validation rule for a phone number. After trimming, an empty string passes; otherwise the
 * first character must be '+' or a digit and every later one a digit. Example: "+12345" and "+"
 * pass, while "1-2345" fails at '-'. char.IsDigit also accepts non-ASCII decimal digits.
 */
using System.Globalization;
using System.Windows.Controls;

namespace TwoGSMModems.ViewModels
{
    class PhoneValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // value must be a string; a null value throws on Trim.
            string phone = ((string) value).Trim();

            bool isValid = true;

            if (phone.Length > 0)
            {
                if (phone[0] == '+' || char.IsDigit(phone[0]))
                {
                    for (int i = 1; i < phone.Length; i++)
                        if (!char.IsDigit(phone[i]))
                        {
                            isValid = false;
                            break;
                        }
                }
                else
                {
                    isValid = false;
                }
            }

            if (!isValid)
                return new ValidationResult(false, "Телефонный номер должен содержать только цифры, но может начинаться с символа '+'");
            else
                return ValidationResult.ValidResult;
        }
    }
}
