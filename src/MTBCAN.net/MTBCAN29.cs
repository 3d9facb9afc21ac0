namespace MTBCAN.net
{
    /// <summary>
    /// CAN29 protocol constants; each value as the modules that write it as a number use it
    /// (MTBSimLSM800SRCommands, MTBSimLSM800PHCommands, MTBSimLSM800PHDiamCommands, MTBRTSimServoCommands).
    /// </summary>
    public static class MTBCAN29
    {
        #region Command classes

        /// <summary>Get: answered with class 8.</summary>
        public const int CMD_ACK = 0x18;
        /// <summary>Set: answered with class 9.</summary>
        public const int CMD_SETGET = 0x19;
        /// <summary>Set, answered only on error.</summary>
        public const int CMD_ERR = 0x1B;

        /// <summary>Error code of a value out of range.</summary>
        public const int ERR_CODE_INVALID_VALUE = 9;

        #endregion

        #region Identification

        /// <summary>Command number of the descriptor read.</summary>
        public const int MCF_IDENTIFY = 0x15;
        /// <summary>Subcommand of the descriptor read.</summary>
        public const int IDENTIFY_GET_INFO = 4;
        /// <summary>Descriptor id of the module's information.</summary>
        public const int IDENT_MODULE = 1;

        /// <summary>Entry: module name.</summary>
        public const int DEV_INFO_NAME = 0x01;
        /// <summary>Entry: address type.</summary>
        public const int DEV_INFO_ADDR_TYPE = 0x02;
        /// <summary>Entry: firmware type.</summary>
        public const int DEV_INFO_FW_TYPE = 0x03;
        /// <summary>Entry: software type (the module address).</summary>
        public const int DEV_INFO_SW_TYPE = 0x04;
        /// <summary>Entry: number of sub-devices.</summary>
        public const int DEV_INFO_SUBDEVICE_COUNT = 0x05;
        /// <summary>Entry: protocols supported.</summary>
        public const int DEV_INFO_PROT_SUPP = 0x06;
        /// <summary>Entry: number of channels.</summary>
        public const int DEV_INFO_NRCHANNELS = 0x07;
        /// <summary>Entry: descriptor version.</summary>
        public const int DEV_INFO_SW_VERSION_INT = 0x08;
        /// <summary>Entry: build date.</summary>
        public const int DEV_INFO_BUILT = 0x09;
        /// <summary>Entry: serial number.</summary>
        public const int DEV_INFO_SERIAL = 0x10;
        /// <summary>Entry: part number.</summary>
        public const int DEV_INFO_VALUES = 0x11;
        /// <summary>Entry: board (CPU) type.</summary>
        public const int DEV_INFO_BOARD_TYPE = 0x12;
        /// <summary>Entry: run level.</summary>
        public const int DEV_INFO_RUN_LEVEL = 0x13;
        /// <summary>Entry: debug support.</summary>
        public const int DEV_INFO_HAS_DEBUG = 0x14;

        /// <summary>Type byte of a string value.</summary>
        public const int DATA_TYPE_STR = 1;
        /// <summary>Type byte of a one-byte value.</summary>
        public const int DATA_TYPE_UI_8 = 3;
        /// <summary>Type byte of a four-byte value.</summary>
        public const int DATA_TYPE_UI_32 = 7;

        #endregion

        #region Servo wheels

        /// <summary>Servo command of the EF2 wheel.</summary>
        public const int D7_OBJON_COMP_SET_CHMODE = 80;
        /// <summary>Servo command of the EF2 wheel, with answer.</summary>
        public const int D7_OBJON_COMP_SET_CHMODE_RET = 81;
        /// <summary>Status (ADC) read of the EF2 module.</summary>
        public const int D7_OBJON_COMP_STATUS = 0x56;
        /// <summary>Servo command of the EF3 wheel.</summary>
        public const int D9_OBJON_COMP_SET_CHMODE = 80;
        /// <summary>Servo command of the EF3 wheel, with answer.</summary>
        public const int D9_OBJON_COMP_SET_CHMODE_RET = 81;
        /// <summary>Status (ADC) read of the EF3 module.</summary>
        public const int D9_OBJON_COMP_STATUS = 0x56;

        /// <summary>Servo subcommand: power.</summary>
        public const int OBJ_ON_RECORD_POWER_STATUS = 0;
        /// <summary>Servo subcommand: CAN baud rate.</summary>
        public const int OBJ_ON_RECORD_CAN_BAUD_POS = 1;
        /// <summary>Servo subcommand: position.</summary>
        public const int OBJ_ON_RECORD_POS = 2;
        /// <summary>Servo subcommand: number of positions.</summary>
        public const int OBJ_ON_RECORD_POS_NR_REACHED = 8;
        /// <summary>Servo subcommand: monitoring.</summary>
        public const int OBJ_ON_RECORD_MONITORING_STEP1 = 31;
        /// <summary>Status subcommand: ADC read.</summary>
        public const int OBJ_ON_RECORD_STATUS = 0x20;

        #endregion
    }
}
