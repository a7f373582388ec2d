/*
 * Holds no members; the tests pass a new instance to each account call.
 */
namespace LanteRia.Model
{
    public class ServerModel
    {
    }
}
