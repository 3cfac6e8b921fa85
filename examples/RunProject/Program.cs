// An example caller of a scan project (job 14): it loads a project from a .plg file and runs it through
// JobRunnerImpl.RunProject with the scanner stand-in DeviceRunner.exe, which scans the images in its feed folder
// (the environment variable DEVICERUNNER_FEED). The pages are named by the project's naming scheme, saved in its
// format to its folder, and its action runs; an existing name is asked about with the program's own dialog.
//   mono RunProject.exe <project.plg> [scanner]      (scanner: default "Virtual Scanner")
// sample.plg and sample.scp beside this file are such a project.
namespace RunProjectExample
{
    using System;
    using System.IO;
    using DocumentCapture;
    using DocumentCaptureCore;

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RunProject.exe <project.plg> [scanner]");
                return 2;
            }
            string scanner = args.Length > 1 ? args[1] : "Virtual Scanner";

            ProjectInfo project = new ProjectInfo(Path.GetFullPath(args[0]), false);

            // The scanner as the program knows it: its model info, if the stand-in wrote it, and its driver name.
            IniDocument scanModule = new IniDocument();
            scanModule.Load(SpecialPath.DeviceInfoFile);
            DeviceInfo device = DeviceInfo.Create(scanner, scanModule);
            device.DriverInfo = new DriverProperty() { Name = scanner };

            ProjectResultCode result = JobRunnerImpl.RunProject(IntPtr.Zero, device, project, null, null, false);
            Console.WriteLine("{0} (save folder: {1})", result, Path.GetFullPath(project.ScanProfile.SaveSettings.GetSaveFolder()));
            return result == ProjectResultCode.Success ? 0 : 1;
        }
    }
}
