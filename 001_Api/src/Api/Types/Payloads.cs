/*
 * Top-level response shape: a success flag plus a typed payload.
 */
using System;

namespace Api.Types
{
    [Serializable]
    class Payloads<T>
    {
        public bool status;
        public Payload<T> payload;
    }
}
