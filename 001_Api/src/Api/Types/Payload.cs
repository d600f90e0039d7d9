/*
 * Response envelope fields shared by API payloads: a transaction key, a token and error text.
 */
using System;

namespace Api.Types
{
    /// <summary>
    /// T is used by no member. All fields come from PayloadBase.
    /// </summary>
    [Serializable]
    public class Payload<T> : PayloadBase
    {
        
    }

    public class PayloadBase
    {
        public string transactionKey;
        public string token;
        public string error;
        public string id_error;
    }
}
