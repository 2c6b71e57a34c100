/*
 * Pairs a name string with a decimal value.
 */
namespace ObreRel.ApiModels
{
    public class NameValueModel
    {
        public string name { get; set; }
        public decimal value { get; set; }
    }
}
