namespace Pelrotix.Transaction.Impl {

    /// <summary>
    /// Holds the receipt and identifiers as given; IosTransactionService sends them as the request
    /// fields.
    /// </summary>
    class IosTransactionData : IIosTransactionData {

        private string m_ProductIdentifier;
        private string m_TransactionIdentifier;
        private string m_Receipt;
        private bool m_IsLive;

        /// <summary>
        /// Arguments are stored unchanged, null included.
        /// </summary>
        public IosTransactionData(string a_ProductIdentifier,
                                  string a_TransactionIdentifier,
                                  string a_Receipt,
                                  bool a_IsLive) {
            m_ProductIdentifier = a_ProductIdentifier;
            m_TransactionIdentifier = a_TransactionIdentifier;
            m_Receipt = a_Receipt;
            m_IsLive = a_IsLive;
        }

        /// <summary>
        /// Gets the product identifier.
        /// </summary>
        /// <returns>The product identifier.</returns>
        public string GetProductIdentifier() {
            return m_ProductIdentifier;
        }

        /// <summary>
        /// Gets the transaction identifier : the value may appear to be non-unique and/or different from are Receipt
        /// This is Apple's responsibility and perfectly normal
        /// </summary>
        /// <returns>The transaction identifier.</returns>
        public string GetTransactionIdentifier() {
            return m_TransactionIdentifier;
        }

        /// <summary>
        /// Gets the receipt of the Sandbox entries
        /// </summary>
        /// <returns>The receipt.</returns>
        public string GetReceipt() {
            return m_Receipt;
        }

        /// <summary>
        /// Gets a value indicating whether we're looking into live entries sent by apple or sandbox entries.
        /// </summary>
        /// <returns><c>true</c>, if live entries , <c>false</c> if sandbox entries.</returns>
        public bool GetIsLive() {
            return m_IsLive;
        }
    }
}
