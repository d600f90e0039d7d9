/*
 * Serializable reply shape that carries a server error message, empty by default.
 */
using System;
using UnityEngine;

namespace Api
{
    [Serializable]
    public class ApiError
    {
        public string error = string.Empty;
    }
}
