using System.Collections.Generic;
using System.Linq;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    using DmmiDmmiErrorType = Ixvera.IFace.Dmmi.ErrorType;
    using CeiadapterimainnodeErrorType = Ixvera.IFace.Ceiadapterimainnode.ErrorType;
    using Ixvera.ctlrsvc.Persist.Types;

    /// <summary>
    /// Maps error types between the management interface, the engine adapter and persistence.
    /// </summary>
    public class Convert
    {
        /// <summary>
        /// Each map must stay one-to-one, because its reverse is built with Reverse.Lookup and
        /// duplicate values would throw during static initialization.
        /// </summary>
        public static Dictionary<DmmiDmmiErrorType,CeiadapterimainnodeErrorType> DmmiErrorType_To_CeiErrorType =
            new Dictionary<DmmiDmmiErrorType,CeiadapterimainnodeErrorType>
                {
                    { DmmiDmmiErrorType.ALERT,   CeiadapterimainnodeErrorType.ALERT },
                    { DmmiDmmiErrorType.FAULT,   CeiadapterimainnodeErrorType.FAULT },
                    { DmmiDmmiErrorType.HEALTH,  CeiadapterimainnodeErrorType.HEALTH },
                    { DmmiDmmiErrorType.INFO,    CeiadapterimainnodeErrorType.INFO },
                    { DmmiDmmiErrorType.WARNING, CeiadapterimainnodeErrorType.WARNING }
                };

        /// <summary>
        /// Static field initializers run in text order, so the forward map must be declared above
        /// its reverse or Lookup receives null.
        /// </summary>
        public static Dictionary<CeiadapterimainnodeErrorType,DmmiDmmiErrorType> CeiErrorType_To_DmmiErrorType =
            Reverse.Lookup(DmmiErrorType_To_CeiErrorType);

        public static Dictionary<DmmiDmmiErrorType,RemErrorTypeEnum> DmmiErrorType_To_RemErrorTypeEnum =
            new Dictionary<DmmiDmmiErrorType,RemErrorTypeEnum>
                {
                    { DmmiDmmiErrorType.ALERT,   RemErrorTypeEnum.REM_ERR_TYPE_ALERT },
                    { DmmiDmmiErrorType.FAULT,   RemErrorTypeEnum.REM_ERR_TYPE_FAULT },
                    { DmmiDmmiErrorType.HEALTH,  RemErrorTypeEnum.REM_ERR_TYPE_HEALTH },
                    { DmmiDmmiErrorType.INFO,    RemErrorTypeEnum.REM_ERR_TYPE_INFO },
                    { DmmiDmmiErrorType.WARNING, RemErrorTypeEnum.REM_ERR_TYPE_WARNING }
                };

        /// <summary>
        /// Used when reading persisted errors; a stored type with no entry here throws on read.
        /// </summary>
        public static Dictionary<RemErrorTypeEnum,DmmiDmmiErrorType> RemErrorTypeEnum_To_DmmiErrorType =
            Reverse.Lookup(DmmiErrorType_To_RemErrorTypeEnum);
    }
}
