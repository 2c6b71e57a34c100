/*
 * Names one talent and gives its integer value.
 */
namespace ObreRel.ApiModels
{
    public class Talent
    {
        public string name { get; set; }
        public int value { get; set; }
    }
}
