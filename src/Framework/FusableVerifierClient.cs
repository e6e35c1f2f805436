/*
 * Verifies fusables with the server on behalf of the fusion core table. While this component is
 * enabled, VerifyComponent is installed as the table's verification action, and disabling it
 * removes the action. A verification answers at once from the cache of ids that already passed and
 * answers CanVerify when offline. Otherwise it sends the id and signature to the server, caching
 * the id only on a true reply.
 */
using Framework.UnityPort;
using System.Collections.Generic;

namespace Framework
{
    public class FusableVerifierClient : NetworkBehaviour
    {
        // Cache recently verified fusables as otherwise a huge performance hit can occur on scene switch if there's 100's of fusables
        // in the current scene.
        private HashSet<FusableId> recentlyVerifiedFusables = new HashSet<FusableId>();

        private void OnEnable()
        {
            if (MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable != null)
            {
                MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.FusableVerificationAction = VerifyComponent;
            }
        }

        private void OnDisable()
        {
            if (MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable != null)
            {
                MonoSingleton<FusionCoreBootStrap>.Instance.FusionCoreTable.FusableVerificationAction = null;
            }
        }

        public void VerifyComponent(Fusable fusable, System.Action<FusableVerificationState> verificationReply)
        {
            if (recentlyVerifiedFusables.Contains(fusable.Id))
            {
                verificationReply(FusableVerificationState.VerifiedSuccess);
                return;
            }

            if (NetworkEntity.IsConnected == false)
            {
                // Offline is reported as CanVerify rather than as a failure, and nothing is
                // cached.
                verificationReply(FusableVerificationState.CanVerify);
                return;
            }

            NetworkRPCWithReply<bool>("VerifyFusable", fusable.Id, fusable.EcdsaSignature).HandleReply((bool verifiedOk) => 
            {
                if (verifiedOk)
                {
                    // Failed ids are not cached, so they are sent to the server again on each
                    // request.
                    recentlyVerifiedFusables.Add(fusable.Id);
                }
                verificationReply(verifiedOk ? FusableVerificationState.VerifiedSuccess : FusableVerificationState.VerifiedFailed);
            });
        }
    }
}
