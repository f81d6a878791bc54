// The command-line phone: `--store DIR --pictures DIR`, then one command a line on standard input.
using System;
using PhoneHost;

int store = Array.IndexOf(args, "--store"), pictures = Array.IndexOf(args, "--pictures");
if (store < 0 || pictures < 0 || store + 1 >= args.Length || pictures + 1 >= args.Length)
{
    Console.Error.WriteLine("usage: PhoneHost --store DIR --pictures DIR");
    return 2;
}
Console.OutputEncoding = System.Text.Encoding.UTF8;
var phone = new Phone(args[store + 1], args[pictures + 1], Console.ReadLine, Console.WriteLine);
phone.Launch();
for (string line; (line = Console.ReadLine()) != null;) phone.Run(line);
return 0;
