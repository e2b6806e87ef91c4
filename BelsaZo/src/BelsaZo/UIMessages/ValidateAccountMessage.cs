namespace BelsaZo.UIMessages
{
    /// <summary>
    /// An account to verify again, and the result of the check.
    /// </summary>
    public class ValidateAccountMessage
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsVerified { get; set; }
    }
}
