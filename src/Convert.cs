/*
 * Holds static lookup tables that translate error types between the Dmmi, CEI adapter and
 * persistence enums. Each reverse table is built from its forward table, so every table pair
 * covers the same five types. A lookup with a type outside these five throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    using DmmiErrorType = Ixvera.IFace.Dmmi.ErrorType;
    using CeiadapterimainnodeErrorType = Ixvera.IFace.Ceiadapterimainnode.ErrorType;
    using Ixvera.ctlrsvc.Persist.Types;

    public class Convert
    {
        public static Dictionary<DmmiErrorType,CeiadapterimainnodeErrorType> DmmiErrorType_To_CeiErrorType =
            new Dictionary<DmmiErrorType,CeiadapterimainnodeErrorType>
                {
                    { DmmiErrorType.ALERT,   CeiadapterimainnodeErrorType.ALERT },
                    { DmmiErrorType.FAULT,   CeiadapterimainnodeErrorType.FAULT },
                    { DmmiErrorType.HEALTH,  CeiadapterimainnodeErrorType.HEALTH },
                    { DmmiErrorType.INFO,    CeiadapterimainnodeErrorType.INFO },
                    { DmmiErrorType.WARNING, CeiadapterimainnodeErrorType.WARNING }
                };

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below the forward table. If
        /// it moved above, ToDictionary would get null and throw.
        /// </summary>
        public static Dictionary<CeiadapterimainnodeErrorType,DmmiErrorType> CeiErrorType_To_DmmiErrorType =
            Reverse.Lookup(DmmiErrorType_To_CeiErrorType);

        public static Dictionary<DmmiErrorType,RemErrorTypeEnum> DmmiErrorType_To_RemErrorTypeEnum =
            new Dictionary<DmmiErrorType,RemErrorTypeEnum>
                {
                    { DmmiErrorType.ALERT,   RemErrorTypeEnum.REM_ERR_TYPE_ALERT },
                    { DmmiErrorType.FAULT,   RemErrorTypeEnum.REM_ERR_TYPE_FAULT },
                    { DmmiErrorType.HEALTH,  RemErrorTypeEnum.REM_ERR_TYPE_HEALTH },
                    { DmmiErrorType.INFO,    RemErrorTypeEnum.REM_ERR_TYPE_INFO },
                    { DmmiErrorType.WARNING, RemErrorTypeEnum.REM_ERR_TYPE_WARNING }
                };

        /// <summary>
        /// Depends on the table above it being initialized first, for the same reason as the CEI
        /// reverse table.
        /// </summary>
        public static Dictionary<RemErrorTypeEnum,DmmiErrorType> RemErrorTypeEnum_To_DmmiErrorType =
            Reverse.Lookup(DmmiErrorType_To_RemErrorTypeEnum);
    }
}
