/*
 * Pairs old and new NftDynamicData snapshots for a single change.
 */
namespace ObreRel.ApiModels
{
    public class SetDynamicDataModel
    {
        public NftDynamicData OldValue { get; set; }
        public NftDynamicData NewValue { get; set; }
    }
}
