using System;
using Licensing;

// Prints this machine's fingerprint and host key; given a licence file, loads it and prints its
// licensee and settings.
Console.WriteLine("Fingerprint: " + CodeGenerator.BuildFingerprint(true, true, true, true));
Console.WriteLine("Host key:    " + CodeGenerator.HostIdentity.GetHostKey());
if (args.Length > 0)
{
    CodeGenerator.GenerationOptions options = new CodeGenerator.GenerationOptions();
    options.LoadFromFile(args[0]);
    Console.WriteLine("Licensee:    " + options.LicenseeName);
    Console.WriteLine("Valid:       " + options.IsValid);
    Console.WriteLine("Style:       " + options.DefaultStyle);
    Console.WriteLine("Grace days:  " + options.GracePeriodDays);
}
