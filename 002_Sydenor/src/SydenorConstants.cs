/*
 * Holds the account id and name, plus two identifier strings that IsOfficialSydenorAccount matches
 * by exact, case-sensitive string equality.
 */
namespace Sydenor
{
    public class SydenorConstants
    {
        public const int SydenorAccountId = 32266;
        public const string SydenorAccountName = "SYDENOR";
        public const string SydenorAccountFuidDev = "DEV_ACCOUNT_FUID";
        public const string SydenorAccountFuidProd = "PROD_ACCOUNT_FUID";
        public static bool IsOfficialSydenorAccount(string fuid) => fuid == SydenorAccountFuidDev || fuid == SydenorAccountFuidProd;
    }
}
