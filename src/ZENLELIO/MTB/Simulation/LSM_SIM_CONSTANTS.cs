/*
 * Holds compile-time string constants that the simulation can report as identification data for a
 * CAN unit: the processor type, serial and SAP numbers, and the names, versions and release dates
 * of the operating system, BIOS and application.
 */
namespace ZENLELIO.MTB.Simulation
{
    static class LSM_SIM_CONSTANTS
    {
        #region CAN related entities

        public const string CAN_CPU_TYPE = "STM32F103";
        public const string CAN_SERIAL = "12345678";
        public const string CAN_SAP = "000000-0000-000";
        public const string CAN_OS_NAME = "RTX51 Tiny";
        public const string CAN_OS_VERSION = "V2.02-SFR_Koop";
        public const string CAN_BIOS_NAME = "MCF RC1";
        public const string CAN_BIOS_VERSION = "01.000";
        public const string CAN_BIOS_DATE = "11/07/2012";
        public const string CAN_APPL_NAME = "MotorControl";
        public const string CAN_APPL_VERSION = "01.004";
        public const string CAN_APPL_DATE = "10/02/2014";

        #endregion
    }
}
