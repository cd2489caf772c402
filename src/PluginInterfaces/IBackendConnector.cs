using System.Collections.Generic;
using System.Threading.Tasks;
using SegmentedContextBuffer.Context;

namespace SegmentedContextBuffer.PluginInterfaces
{
    /// <summary>
    /// Defines the contract for a component that handles communication between the framework and a backend AI engine, re: an <see cref="IAiPersona"/> instance.
    /// </summary>
    public interface IBackendConnector
    {
        /// <summary>
        /// The friendly identifier for this backend brain.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Sends the assembled context to the backend engine and asynchronously obtains a response.
        /// </summary>
        /// <param name="context">The context buffer to be transmitted.</param>
        /// <param name="parameters">The parameters to be used within the backend engine.</param>
        /// <returns>A task that returns the response from the backend.</returns>
        Task<IBackendResponse> GetCompletionAsync(ContextBuffer context, IDictionary<string, object> parameters);
    }
}
