/*
 * Request type that reuses ReservationModel's identifiers and state, with no extra members.
 */
using WcfTalvaZa;

namespace WcfTalvaZa
{
    public class ReservationRequest : ReservationModel
    {

    }
}
