/*
 * Reads typed values out of Newtonsoft JSON objects without letting an exception escape. Every
 * method catches, logs the stack trace and message at Fatal level through Logger.Instance when it
 * is set, and falls back to a default, false or null. The Read* methods take a JObject and convert
 * whatever token sits under the key, so a token of the wrong kind fails conversion and ends in the
 * logged fallback. The extension methods take any object and check that it is a JObject and that
 * the token has exactly the expected JSON type, so a mismatch returns the fallback without
 * logging. ParseJsonString produces the object those extensions expect.
 */
using CSharpUtils.Logger;
using Newtonsoft.Json.Linq;
using System;

namespace CSharpUtils.JsonUtils
{
    public static class JsonUtils
    {
        /// <summary>
        /// A missing key returns DefaultValue without logging, while a null ParsedData throws from
        /// ContainsKey and returns DefaultValue through the catch. Numbers and booleans are
        /// converted to their text form, whereas a nested object or array cannot become a string
        /// and falls to the catch.
        /// </summary>
        public static string ReadJsonStringValue(JObject ParsedData, string Key, string DefaultValue)
        {
            try
            {
                if (ParsedData.ContainsKey(Key))
                {
                    // A key present with a JSON null yields null here, not DefaultValue.
                    return ParsedData[Key].ToObject<string>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Unlike GetBool, this converts through Newtonsoft rather than checking the token type, so
        /// a non-boolean token returns DefaultValue only when that conversion throws.
        /// </summary>
        public static bool ReadJsonBoolValue(JObject ParsedData, string Key, bool DefaultValue)
        {
            try
            {
                if (ParsedData.ContainsKey(Key))
                {
                    return ParsedData[Key].ToObject<bool>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// A number outside the int range, such as 3000000000, fails conversion and returns
        /// DefaultValue after a Fatal log entry.
        /// </summary>
        public static int ReadJsonIntValue(JObject ParsedData, string Key, int DefaultValue)
        {
            try
            {
                if (ParsedData.ContainsKey(Key))
                {
                    return ParsedData[Key].ToObject<int>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Only an object token converts; an array or scalar under the key throws inside ToObject
        /// and returns DefaultValue.
        /// </summary>
        public static JObject ReadJsonObjectValue(JObject ParsedData, string Key, JObject DefaultValue)
        {
            try
            {
                if (ParsedData.ContainsKey(Key))
                {
                    return ParsedData[Key].ToObject<JObject>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Array counterpart of ReadJsonObjectValue: only an array token converts, and anything
        /// else falls to the catch and returns DefaultValue.
        /// </summary>
        public static JArray ReadJsonArrayValue(JObject ParsedData, string Key, JArray DefaultValue)
        {
            try
            {
                if (ParsedData.ContainsKey(Key))
                {
                    return ParsedData[Key].ToObject<JArray>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Extension on object, so callers write text.ParseJsonString(out var data). Anything that
        /// is not a string becomes null through the as cast and makes JObject.Parse throw, as do
        /// malformed text and a root that is an array, giving false with ParsedData null.
        /// </summary>
        public static bool ParseJsonString(this object JsonString, out object ParsedData)
        {
            try
            {
                ParsedData = JObject.Parse(JsonString as string);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                // The out parameter must be assigned on every path, so failure hands back null
                // alongside false.
                ParsedData = null;
            }

            return false;
        }

        /// <summary>
        /// Accepts only tokens of JSON type Integer, so "5" or 5.0 returns DefaultValue silently;
        /// an integer too large for int passes the type check, then throws in ToObject, which logs
        /// and returns DefaultValue.
        /// </summary>
        public static int? GetInt(this object Data, string Key, int? DefaultValue = null)
        {
            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) && value.Type == JTokenType.Integer)
                {
                    return value.ToObject<int>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Only string tokens qualify, so unlike ReadJsonStringValue a number under the key returns
        /// DefaultValue instead of its text.
        /// </summary>
        public static string GetString(this object Data, string Key, string DefaultValue = null)
        {
            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) && value.Type == JTokenType.String)
                {
                    return value.ToObject<string>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// Only true/false tokens qualify; the string "true" returns DefaultValue here, though
        /// TryGetBool accepts it.
        /// </summary>
        public static bool? GetBool(this object Data, string Key, bool? DefaultValue = null)
        {
            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) && value.Type == JTokenType.Boolean)
                {
                    return value.ToObject<bool>();
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }

            return DefaultValue;
        }

        /// <summary>
        /// When the key is missing or its value is not an object, DefaultValue is returned only if
        /// it is itself a JObject; a default of any other type gives null. The catch, by contrast,
        /// returns DefaultValue whatever its type.
        /// </summary>
        public static object GetObject(this object Data, string Key, object DefaultValue = null)
        {
            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) &&
                                   value.Type == JTokenType.Object)
                {
                    return value.ToObject<JObject>();
                }
                else
                {
                    if (DefaultValue is JObject)
                    {
                        return DefaultValue;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }
            return null;
        }

        /// <summary>
        /// Same fallback rule as GetObject applied to JArray: a default that is not a JArray
        /// becomes null unless an exception occurred.
        /// </summary>
        public static object GetArray(this object Data, string Key, object DefaultValue = null)
        {
            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) &&
                    value.Type == JTokenType.Array)
                {
                    return value.ToObject<JArray>();
                }
                else
                {
                    if (DefaultValue is JArray)
                    {
                        return DefaultValue;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return DefaultValue;
            }
            return null;
        }

        /// <summary>
        /// The out value is set to -1 before any check, so every false return leaves -1 there; a
        /// true return carries the integer, which may itself be -1.
        /// </summary>
        public static bool TryGetInt(this object Data, string Key, out int DefaultValue)
        {
            DefaultValue = -1;

            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) && value.Type == JTokenType.Integer)
                {
                    DefaultValue = value.ToObject<int>();
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Only string tokens succeed; on false the out value is null.
        /// </summary>
        public static bool TryGetString(this object Data, string Key, out string DefaultValue)
        {
            DefaultValue = null;

            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) && value.Type == JTokenType.String)
                {
                    DefaultValue = value.ToObject<string>();
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }

            return false;
        }

        public static bool TryGetBool(this object Data, string Key, out bool DefaultValue)
        {
            DefaultValue = false;

            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var token))
                {
                    if (token.Type == JTokenType.Boolean)
                    {
                        DefaultValue = token.ToObject<bool>();
                        return true;
                    }

                    // A string token is accepted when bool.TryParse reads it, ignoring case, so
                    // "TRUE" gives true while "yes" or "1" returns false with the out value left
                    // false.
                    if (token.Type == JTokenType.String && bool.TryParse(token.ToString(), out var parsedValue))
                    {
                        DefaultValue = parsedValue;
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Only object tokens succeed; on false the out value stays null.
        /// </summary>
        public static bool TryGetObject(this object Data, string Key, out object DefaultValue)
        {
            DefaultValue = null;
            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) &&
                    value.Type == JTokenType.Object)
                {
                    DefaultValue = value.ToObject<JObject>();
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Array counterpart of TryGetObject: succeeds only for array tokens and leaves null
        /// otherwise.
        /// </summary>
        public static bool TryGetArray(this object Data, string Key, out object DefaultValue)
        {
            DefaultValue = null;

            try
            {
                if (Data is JObject jObject && jObject.TryGetValue(Key, out var value) &&
                                   value.Type == JTokenType.Array)
                {
                    DefaultValue = value.ToObject<JArray>();
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Logger.Instance?.Fatal($"Fatal Error: {exception.StackTrace}\nErrorMessage: {exception.Message}");
                return false;
            }

            return false;
        }
    }
}
