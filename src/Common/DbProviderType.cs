/*
 * Lists the provider kinds that DbHelp's constructor turns into a factory.
 */
namespace RaldaZa.Framework.FileRecycle.Common
{
    internal enum DbProviderType
    {
        SqlServer2000,
        SqlServer,
        Oracle,
        OleDb,
        SqLite
    }
}
