// The module host's part: creates the module, runs its steps up to Start, and on a line (or the
// end) of standard input stops it again.
using System;
using Ixvera.Dvcprx.Dmms.PrinterError;

Pri2Module module = new Pri2Module();
module.Init().Wait();
module.InfraRegister().Wait();
module.Connect().Wait();
module.Prepare().Wait();
module.Start().Wait();

Console.WriteLine("Module started; press Enter to stop.");
Console.ReadLine();

module.Stop().Wait();
module.Disconnect().Wait();
module.Terminate().Wait();
