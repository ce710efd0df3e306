/*
 * Lists the two transaction directions, buy and sell.
 */
namespace MelreRio.Models
{
    public enum TxType
    {
        Buy,
        Sell
    }
}
