/*
 * Codes the service writes into ResponseBase: Status as a number (OK 0, Error 1) and the
 * name of an Error as the error text.
 */
namespace WcfTalvaZa.Responses
{
    public enum Status
    {
        OK,
        Error
    }

    public enum Error
    {
        NoInputData,
        Error,
        ConnectionToDBFaild,
        MappingError
    }
}
