/*
 * Names a game item and gives it a decimal amount, which defaults to one when left unset.
 */
namespace ObreRel.ApiModels
{
    public class GameItemNameAmountDto
    {
        public string item_name { get; set; }
        public decimal amount { get; set; } = 1;
    }
}
