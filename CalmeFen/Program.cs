namespace CalmeFen
{
    class Program
    {
        static void Main(string[] args)
        {
            Link.Initialise();

            // Registered to run at sign-in with /s; with no switch, or another one, nothing is done.
            if (args.Length == 0 || args[0] != "/s") return;

            if (Core.GetLogonRotateKey() == Core.LogonRotateKey.Rotate)
            {
                Core.RotateLogon();
            }
        }
    }
}
