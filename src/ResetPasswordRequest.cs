/*
 * Request type that takes ResetPasswordModel's single email field unchanged.
 */
using WcfTalvaZa;

namespace WcfTalvaZa
{
    public class ResetPasswordRequest : ResetPasswordModel
    {

    }
}
