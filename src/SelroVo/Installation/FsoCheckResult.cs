/*
 * Holds one installer update check result: a status, plus the version required by the version file
 * and the version found locally.
 */
using System;
using SelroVo.Enums;

namespace SelroVo.Installation
{
    public class FsoCheckResult
    {
        public Version RequiredVersion;

        public InstallationStatus ResultStatus;
        public Version MsiVersion;

        public FsoCheckResult(InstallationStatus resultStatus)
        {
            ResultStatus = resultStatus;
        }
    }
}
