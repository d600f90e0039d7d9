/*
 * Lowercases a bool's text, so true becomes "true" for form fields.
 */
using System;

namespace Api
{
    static class ApiUtils
    {
        public static string ToBoolString(this bool value) => value.ToString().ToLower(); 
    }
}
