using System;
using LanteRia.Model;
using LanteRia.Pgsql.DAL.Admin;

namespace Example
{
    // Creates the user given as <login> <name> <password>, then prints every user: id, login, name.
    public class Program
    {
        public static void Main(string[] args)
        {
            AdminDAL admin = new AdminDAL();
            admin.CreateUser(new UserModel { UserID = args[0], UserName = args[1], Password = args[2], isValid = true });
            foreach (UserModel user in admin.GetAllUsers())
            {
                Console.WriteLine("{0} {1} {2}", user.ID, user.UserID, user.UserName);
            }
        }
    }
}
