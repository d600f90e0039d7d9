/*
 * A transaction key and token pair; Profile inherits both.
 */
namespace Api.Types
{
    public class TransactionKey
    {
        public string transactionKey;
        public string token;
    }
}
