/*
 * The connection that DatabaseGateway works through: the open provider connection and text
 * commands created on it. DatabaseConnection implements it.
 */
using System.Data;

namespace WcfTalvaZa
{
    public interface IDatabaseConnection
    {
        IDbConnection UnderlyingConnection { get; }

        IDbCommand CreateCommandFor(string dynamicSqlExpression);
    }
}
