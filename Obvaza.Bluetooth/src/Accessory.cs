/*
 * Defines the numeric codes of a packet protocol: PacketType gives each packet kind an explicit
 * one-byte code, PollCommand numbers its commands implicitly from zero in declaration order, and
 * ReportType selects a report or export kind. The enums carry no logic, so their values matter
 * wherever they are cast to or from integers.
 */
namespace Obvaza.Bluetooth {
    /// <summary>
    /// Codes 0x00 through 0x1F are contiguous, then the numbering jumps to 0x3E and 0x3F before the
    /// program block.
    /// </summary>
    public enum PacketType {

        PKT_NONE = 0x00,
        PKT_POLL = 0x01,
        PKT_ACK = 0x02,
        PKT_NAK = 0x03,
        PKT_RTIME = 0x04,
        PKT_CYCLES = 0x05,
        PKT_GLOBAL1 = 0x06,
        PKT_GLOBAL2 = 0x07,
        PKT_PROGNAME = 0x08,
        PKT_PUMPNAME = 0x09,
        PKT_UNITNAME = 0x0A,
        PKT_CUSTNAME = 0x0B,
        PKT_WASHSTAT = 0x0C,
        PKT_PUMPCAL = 0x0D,
        PKT_REPORT = 0x0E,
        PKT_PUMPOPS = 0x0F,
        PKT_SERIAL_NUM = 0x10,
        PKT_CYC_DOSE = 0x11,
        PKT_COMMENTS = 0x12,
        PKT_DIAG_STATUS = 0x13,
        PKT_DIAG_CMD = 0x14,
        PKT_CYCLE_TIME = 0x15,
        PKT_UNIT_DESCRIPTION = 0x16,
        PKT_DONGLE = 0x17,
        PKT_PROG_ENABLE = 0x18,
        PKT_RF_DISCOVER = 0x19,
        PKT_RF_ANNOUNCE = 0x1A,
        PKT_RF_SETTINGS = 0x1B,
        PKT_AUTO_FS = 0x1C,
        PKT_RESETTO_FS = 0x1D,
        PKT_UNIT_TIME = 0x1E,
        PKT_OPS_LOG = 0x1F,
        PKT_OBVAZA = 0x3E,
        PKT_ERASEEEPROM = 0x3F,

        /// <summary>
        /// Program packets come in A/B pairs: program n uses 0x40 + 2(n - 1) for A and the next
        /// code for B, so program 3 is 0x44 and 0x45, and program 21 ends the block at 0x69.
        /// </summary>
        PKT_PROG1A = 0x40,
        PKT_PROG1B = 0x41,
        PKT_PROG2A = 0x42,
        PKT_PROG2B = 0x43,
        PKT_PROG3A = 0x44,
        PKT_PROG3B = 0x45,
        PKT_PROG4A = 0x46,
        PKT_PROG4B = 0x47,
        PKT_PROG5A = 0x48,
        PKT_PROG5B = 0x49,
        PKT_PROG6A = 0x4A,
        PKT_PROG6B = 0x4B,
        PKT_PROG7A = 0x4C,
        PKT_PROG7B = 0x4D,
        PKT_PROG8A = 0x4E,
        PKT_PROG8B = 0x4F,
        PKT_PROG9A = 0x50,
        PKT_PROG9B = 0x51,
        PKT_PROG10A = 0x52,
        PKT_PROG10B = 0x53,
        PKT_PROG11A = 0x54,
        PKT_PROG11B = 0x55,
        PKT_PROG12A = 0x56,
        PKT_PROG12B = 0x57,
        PKT_PROG13A = 0x58,
        PKT_PROG13B = 0x59,
        PKT_PROG14A = 0x5A,
        PKT_PROG14B = 0x5B,
        PKT_PROG15A = 0x5C,
        PKT_PROG15B = 0x5D,
        PKT_PROG16A = 0x5E,
        PKT_PROG16B = 0x5F,
        PKT_PROG17A = 0x60,
        PKT_PROG17B = 0x61,
        PKT_PROG18A = 0x62,
        PKT_PROG18B = 0x63,
        PKT_PROG19A = 0x64,
        PKT_PROG19B = 0x65,
        PKT_PROG20A = 0x66,
        PKT_PROG20B = 0x67,
        PKT_PROG21A = 0x68,
        PKT_PROG21B = 0x69,

        PKT_SETLOADPUMP = 0x6A,
        /// <summary>
        /// PKT_LAST sits one past the highest code above it, 0x6A.
        /// </summary>
        PKT_LAST = 0x6B
    }

    /// <summary>
    /// With no explicit values, CMD_NONE is 0 and each member is one more than the last, so
    /// CMD_GET_PROGDATA is 10 and CMD_GET_OPS_LOG is 29; inserting or reordering members shifts
    /// every later value.
    /// </summary>
    public enum PollCommand {
        CMD_NONE,
        CMD_GET_RUNTIME,
        CMD_GET_CYCLES,
        CMD_GET_GLOBAL,
        CMD_GET_PROGNAME,
        CMD_GET_PUMPNAME,
        CMD_GET_UNITNAME,
        CMD_GET_CUSTNAME,
        CMD_GET_WASHSTAT,
        CMD_GET_PUMPCAL,
        CMD_GET_PROGDATA,
        CMD_ERASE_FORMULA,
        CMD_ERASE_NAMES,
        CMD_RESET,
        CMD_LOCK,
        CMD_UNLOCK,
        CMD_GET_REPORT,
        CMD_GET_CYC_DOSE,
        CMD_GET_COMMENTS,
        CMD_GET_CYCLE_TIME,
        CMD_ERASE_CYCLE,
        CMD_GET_UNIT_DESC,
        CMD_GET_RF_SETTINGS,
        CMD_GET_EN_PROGS,
        CMD_GET_AUTOFS_CFG,
        CMD_GET_RESETTOFS_CFG,
        CMD_GET_UNIT_TIME,
        CMD_GET_LOAD_PUMPS,
        CMD_MEASURED_TEMP,
        CMD_GET_OPS_LOG
    };

    /// <summary>
    /// Report and export kind; PulseCounts is the settings report (REPORT_TYPE_STATUS).
    /// </summary>
    public enum ReportType {
        /// <summary>
        /// Values 1 and 2 have no member, so casting either gives an unnamed ReportType.
        /// </summary>
        Cycles = 0,
        PulseCounts = 3
    }
}
