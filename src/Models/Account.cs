/*
 * Holds the signed-in user's profile as the "me" call returns it, with their KRL balance.
 */
namespace MelreRio.Models
{
    public class Account
    {
        public string Username { get; set; }
        public string email { get; set; }
        public string AvatarURL { get; set; }
        public double KRLtotal { get; set; }
        public string RefLink { get; set; }
    }
}
