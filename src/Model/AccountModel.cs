/*
 * Carries one account's fields for AdminDAL; the tests show Bank stored as bankno and Start as a
 * date string in datestart.
 */
namespace LanteRia.Model
{
    public class AccountModel
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string TaxID { get; set; }
        public string Address { get; set; }
        public string Telphone { get; set; }
        public string Bank { get; set; }
        public string Start { get; set; }
        public string Standard { get; set; }
        public string EnterpriseID { get; set; }
        public string Manager { get; set; }
        public bool IsDeleted { get; set; }
    }
}
