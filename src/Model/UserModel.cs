/*
 * Carries a user; ID is the row key, while UserID is the login.
 */
namespace LanteRia.Model
{
    public class UserModel
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool isValid { get; set; }
        public bool isDeleted { get; set; }
    }
}
