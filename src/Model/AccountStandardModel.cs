/*
 * Carries an account standard: its id, name and valid flag.
 */
namespace LanteRia.Model
{
    public class AccountStandardModel
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool Valid { get; set; }
    }
}
