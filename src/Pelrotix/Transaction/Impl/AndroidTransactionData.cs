namespace Pelrotix.Transaction.Impl
{
    /// <summary>
    /// Holds the product id, purchase token and order id as given; nothing is validated or copied.
    /// </summary>
    public class AndroidTransactionData : IAndroidTransactionData
    {
        private string m_ProductId;
        private string m_PurchaseToken;
        private string m_OrderId;

        /// <summary>
        /// Arguments are stored unchanged, null included; AndroidTransactionService sends them as
        /// the request fields.
        /// </summary>
        public AndroidTransactionData(string a_ProductId, string a_PurchaseToken, string a_OrderId)
        {
            m_ProductId = a_ProductId;
            m_PurchaseToken = a_PurchaseToken;
            m_OrderId = a_OrderId;
        }

        /// <summary>
        /// Get the identifier associated with the product that was processed by Android
        /// </summary>
        /// <returns>The product identifier</returns>
        public string GetProductId()
        {
            return m_ProductId;
        }

        /// <summary>
        /// Get the purchase token associated with this transaction.
        /// </summary>
        /// <returns>The purchase token</returns>
        public string GetPurchaseToken()
        {
            return m_PurchaseToken;
        }

        /// <summary>
        /// Get the order id associated with this transaction.
        /// </summary>
        /// <returns>The order id</returns>
        public string GetOrderId()
        {
            return m_OrderId;
        }
    }
}
