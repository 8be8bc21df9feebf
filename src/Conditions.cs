namespace Intel.SBA.Utils
{
    public static class Conditions
    {
        /// <summary>
        /// True when the SBA registry key holds IsPreProduction = 1.
        /// </summary>
        public static bool IsPreProduction
        {
            get { return BottomAppHelper.GetValue(RegistryInterface.SbaRegistryKey, "IsPreProduction") == "1"; }
        }
    }
}
