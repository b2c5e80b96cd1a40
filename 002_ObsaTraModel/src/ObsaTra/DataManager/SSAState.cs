using System;
using System.Threading;
using System.Threading.Tasks;
using ObsaTra.Model;
using ObsaTra.Model.Client;
using ObsaTra.Model.Components;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Background check of the units found in the network: every updateTimeMs it asks each unit
    /// whether it answers (ObsaTraClientProzessor.CheckSSAResponse sets AnswerTCP and the address
    /// that answered), until the token is cancelled.
    /// </summary>
    internal class SSAState
    {
        private readonly int updateTimeMs;
        private readonly TaltanorNetworkModule networkModules;
        private readonly CancellationToken cancellationToken;

        internal SSAState(int updateTimeMs, TaltanorNetworkModule networkModules, CancellationToken cancellationToken)
        {
            this.updateTimeMs = updateTimeMs;
            this.networkModules = networkModules;
            this.cancellationToken = cancellationToken;
        }

        internal async Task CheckSSAStatesAsync()
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    foreach (TaltanorModule module in networkModules.GetModules())
                    {
                        if (cancellationToken.IsCancellationRequested) return;
                        await ObsaTraClientProzessor.CheckSSAResponse(module);
                    }
                    await Task.Delay(Math.Max(updateTimeMs, 100), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Log(MessageType.WARNING, "SSAState: " + e.Message);
                }
            }
        }
    }
}
