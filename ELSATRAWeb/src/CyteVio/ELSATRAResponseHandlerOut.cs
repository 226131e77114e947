/*
 * Sends a locally built response to the peer whose request it answers. The response is parsed, and
 * each entry in ELSATRARequestHandlerIn._alRequestListIn whose DeviceToID and Sequence strings
 * match triggers a send.
 */
namespace CyteVio {
    public class ELSATRAResponseHandlerOut {

        public ELSATRAResponseHandlerOut(string strResponse) {
            TransactionStructure tsResponse = new TransactionStructure();
            TransactionStructure.transactionDeConstructor(strResponse, ref tsResponse);
            this.ProcessResponse(ref strResponse, ref tsResponse);
        }

        private void ProcessResponse(ref string strResponse, ref TransactionStructure tsResponse) {
            foreach (TransactionStructure tsT in ELSATRARequestHandlerIn._alRequestListIn) {
                // Matching compares the strings exactly, so "05" does not match "5". An entry is
                // removed only when its send succeeds; after a failed send the search goes on.
                if (tsResponse.DeviceToID == tsT.DeviceToID && tsResponse.Sequence == tsT.Sequence && TransactionEngine.SendMessage(strResponse)) {
                    ELSATRARequestHandlerIn._alRequestListIn.Remove(tsT);
                    break;
                }
            }
        }
    }
}
