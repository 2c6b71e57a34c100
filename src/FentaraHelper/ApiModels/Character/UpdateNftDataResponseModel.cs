/*
 * Adds nothing to SetDynamicDataModel and only gives that shape another name.
 */
namespace ObreRel.ApiModels.Character
{
    public class UpdateNftDataResponseModel : SetDynamicDataModel
    {
    }
}
