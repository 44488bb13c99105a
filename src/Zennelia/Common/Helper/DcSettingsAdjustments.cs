/*
 * Adjusts DC program settings by year, revision and group, and grants the license of hidden
 * licensed DC programs to visible unlicensed ones with the same registry name. Both methods change
 * the objects they are given in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennelia.Common.Helper
{
    internal static class DcSettingsAdjustments
    {
        internal const int DcFoundationEngineeringGroupId = 24;
        internal const int DcSoilMechanicsGroupId = 25;

        /// <summary>
        /// Non-DC programs are left untouched, and DC programs older than 2024 lose their start
        /// arguments.
        /// </summary>
        internal static void AdjustProgramIfRequired(BaseProgram program)
        {
            if (!program.IsDc) return;

            if (program.Year < 2024)
            {
                program.StartArguments = String.Empty;
            }

            if (program.GroupId == DcFoundationEngineeringGroupId)
            {
                // For example, 2024 revision 2 and any 2025 program keep HasOutput, while 2024
                // revision 1 or 2023 lose it.
                if (program.Year < 2025
                    && !(program.Year == 2024 && program.Revision == 2))
                {
                    program.HasOutput = false;
                }
            }
            else if (program.GroupId == DcSoilMechanicsGroupId)
            {
                // This can only clear HasOutput, never set it, so a 2024 program ends false.
                program.HasOutput = program.HasOutput && program.Year >= 2025;
            }
        }

        internal static void AdjustLicensingOfDcPrograms(List<DCProgram> dcPrograms)
        {
            var hiddenLicensedSubPrograms = dcPrograms.Where(dcProgram => dcProgram.IsLicensed && !dcProgram.IsVisible).ToList();
            // A visible, unlicensed program qualifies when any hidden licensed program shares its
            // RegistryName.
            var dcProgramsRepresentsLicensedProgram = dcPrograms.Where(mainProgram => !mainProgram.IsLicensed
                                                                                        && mainProgram.IsVisible
                                                                                        && hiddenLicensedSubPrograms.Any
                                                                                        (
                                                                                            subProgram => mainProgram.RegistryName == subProgram.RegistryName));
            foreach(var mainProgram in dcProgramsRepresentsLicensedProgram.Distinct())
            {
                mainProgram.IsLicensed = true;
            }
        }
    }
}
