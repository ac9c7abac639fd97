/*
 * Checks an address against a Unicode-aware pattern; a null address, or a match that runs past 10
 * ms, throws inside the try and yields false.
 */
using System;
using System.Text.RegularExpressions;

namespace CSharpUtils.MailUtils
{
    public class MailService
    {
        public bool IsEmailValid(string Email)
        {
            try
            {
                var pattern = @"^[\p{L}\p{M}\p{N}_]([-_+\.'&!\p{L}\p{M}\p{N}])+@(?=.{4,256}$)([\p{L}\p{N}\p{M}]+([-_][\p{L}\p{N}\p{M}]+)*[.])+[\p{L}\p{M}]{2,22}$";
                return Regex.IsMatch(Email, pattern, RegexOptions.None, TimeSpan.FromMilliseconds(10));
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }
        }
    }
}
