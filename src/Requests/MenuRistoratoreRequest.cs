/*
 * Reuses the menu entry fields of MenuRistoratoreModel as a request type, adding nothing.
 */
using WcfTalvaZa.Base;

namespace WcfTalvaZa.Requests
{
    public class MenuRistoratoreRequest : MenuRistoratoreModel
    {

    }
}
