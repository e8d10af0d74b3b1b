using System;

namespace Maestro
{
    // Enum defines hardware configuration 
    public enum EnumHW_Configs
    {
        UMCX_PTCS_I,    // reported by UMCX as PTCS-I
        UMCX_PTCS_SV,   // reported by UMCX as PTCS-SV for HiRes
        UMCX_PTCS_SX,   // reported by UMCX as PTCS-SX for ForceManual
        UMCX_PTCS_SB,   // reported by UMCX as PTCS-SB for Backup

        UMC_PTCS_I,     // UMC hw as PTCS-I
        UMC_PTCS_SV,    // UMC hw as PTCS-SV
        UMC_PTCS_SX,    // UMC hw as PTCS-SX
        UMC_PTCS_SB,    // UMC hw as PTCS-SB

        ProIndexer,
        ProSV,
        ProSX,
        ProSB,
        ProMS,
        DomePro2_d,
        DomePro2_c,
        DomePro2_r,

        /// <summary>
        /// Unknown is declared last, so it takes the highest underlying value; adding a hardware
        /// entry before it shifts its number, and code storing the integer would then read the
        /// wrong name.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// DegF comes first, so a new or default value of this enum is Fahrenheit.
    /// </summary>
    public enum EnumTemperatureFormats
    {
        DegF,
        DegC
    }


}
