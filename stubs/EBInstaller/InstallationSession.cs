// Stand-in for EBInstaller, the maker's licence service (not available here). It always refuses:
// no key is accepted, no trial days are given and nothing is saved as activated.

using System;

namespace EBInstaller
{
    public enum EBInterfaces
    {
        Camera
    }

    public enum InstallStatus
    {
        InUse,
        Activated
    }

    public class InstallationSession
    {
        public InstallationSession(EBInterfaces product)
        {
        }

        /// <summary>
        /// Nothing to write to here, so the activation form goes on to the key check, which refuses.
        /// </summary>
        public bool CanWriteToRegistry()
        {
            return true;
        }

        /// <summary>
        /// The stand-in keeps no install status.
        /// </summary>
        public void UpdateInstallStatusUsingMAC(InstallStatus status)
        {
        }

        /// <summary>
        /// The stand-in keeps no install status.
        /// </summary>
        public void UpdateInstallStatus(InstallStatus status)
        {
        }

        /// <summary>
        /// Refuses every activation key.
        /// </summary>
        public void StartSession(string activationKey, Version version)
        {
            throw new InvalidOperationException("The activation key is not valid.");
        }

        /// <summary>
        /// Saves nothing.
        /// </summary>
        public void SaveInstallationInfoToRegistry()
        {
        }

        /// <summary>
        /// Starts no trial and saves nothing; GetTrialDaysLeft stays at zero.
        /// </summary>
        public void InsertUpdateTrialSession(Version version, string trialKey)
        {
        }

        /// <summary>
        /// No trial days are given.
        /// </summary>
        public int GetTrialDaysLeft()
        {
            return 0;
        }
    }

    public static class SoftwareActivation
    {
        /// <summary>
        /// Always throws: no installation is registered with this stand-in.
        /// </summary>
        public static void ValidateRegistration(InstallationSession session, Version currentVersion, bool silent)
        {
            throw new InvalidOperationException("The software is not registered.");
        }
    }
}
