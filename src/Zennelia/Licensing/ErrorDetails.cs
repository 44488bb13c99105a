/*
 * Immutable holder, set only through its constructor, that bundles result details, the service
 * Result and a verifier result.
 */
using System.Collections.Generic;
using Zennelia.Licensing.ServiceReference;

namespace Zennelia.Licensing
{
    internal class ErrorDetails
    {
        internal List<ResultDetails> Message { get; }
        internal Result Data { get; }
        internal LicenceVerifierResult Result { get; }

        internal ErrorDetails(List<ResultDetails> message, Result data,
                              LicenceVerifierResult result)
        {
            this.Message = message;
            this.Data = data;
            this.Result = result;
        }
    }
}
