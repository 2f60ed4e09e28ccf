/*
 * Request type that reuses FavouritesModel's user-to-restaurant link unchanged.
 */
using WcfTalvaZa;

namespace WcfTalvaZa
{
    public class FavouritesRequest : FavouritesModel
    {

    }
}
