/*
 * Names transaction type codes from 1 to 127, declared out of numeric order and with gaps; no
 * member is 0, so default(tranType) has no name.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum tranType
    {
        tranTypeSys = 1,

        tranTypeSioComm,

        tranTypeCardBin,

        tranTypeCardBcd,

        tranTypeCardFull,

        tranTypeCardID,

        tranTypeCoS,

        tranTypeREX,

        tranTypeCoSDoor,

        tranTypeProcedure,

        tranTypeUserCmnd,

        tranTypeActivate,

        tranTypeAcr,

        tranTypeMpg,

        tranTypeArea,

        tranTypeAsset,

        tranTypeBio1,

        tranTypeUserCmndX,

        tranTypeUseLimit,

        tranTypeWebActivity,

        tranTypeDblCardFull,

        tranTypeDblCardID,

        /// <summary>
        /// From here most values are pinned, and an unpinned member takes the previous member's
        /// value plus one, e.g. tranTypeFileDownloadStatus is 27 after tranTypeCoSElevator = 26; 23
        /// (tranTypeMpgIps) is declared further down.
        /// </summary>
        tranTypeOperatingMode = 24,
        tranTypeCoSElevator = 26,
        tranTypeFileDownloadStatus,
        tranTypeCoSElevatorAccess = 29,
       
        tranTypeI64CardFull = 37,
        tranTypeI64CardID,
        
        tranTypeMpgIps = 23,                
        tranTypeOAL = 25,
        tranTypeBioExt = 34,
        tranTypeAssetI64 = 32,
        tranTypeBio1I64,

        tranTypeI64CardFullIc32 = 53,
        tranTypeI64CardIDAAM,
        
        tranTypeAsci = 126,
        tranTypeSioDiag = 127,

        tranTypeI64CardFullAAM = 69,
        tranTypeAcrExtFeatureStls = 64,
        /// <summary>
        /// Implicit, so it is 65; a member added without a value after any pinned one takes that
        /// value plus one, which may already be in use.
        /// </summary>
        tranTypeAcrExtFeatureCoS 
    };


}
