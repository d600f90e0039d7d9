/*
 * A response that carries only a success flag.
 */
using System;
namespace Api.Types
{
    [Serializable]
    class Status
    {
        public bool status;      
    }
}
