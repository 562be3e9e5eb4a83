/*
 * Runs a host program as a child process on a script and checks its replies line by line. Each
 * script line names a call with its arguments, and each reply line repeats the name and adds the
 * results. The single test replays one session across the camera, filter wheel, dome, focuser and
 * telescope.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class HostTests
{
	/// <summary>Runs the native host stand-in that `make` builds into build/, on a script.</summary>
	static string[] RunHost(string script)
	{
		var dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (dir != null && !File.Exists(Path.Combine(dir.FullName, "build", "ascom_host")))
			dir = dir.Parent;
		Assert.True(dir != null, "build/ascom_host is missing: run make");
		var start = new ProcessStartInfo(Path.Combine(dir.FullName, "build", "ascom_host")) { RedirectStandardInput = true, RedirectStandardOutput = true };
		using var host = Process.Start(start);
		host.StandardInput.Write(script);
		// Closing input ends the script, and reading all output before waiting keeps the host from
		// blocking on a full pipe.
		host.StandardInput.Close();
		string output = host.StandardOutput.ReadToEnd();
		Assert.True(host.WaitForExit(60000));
		Assert.Equal(0, host.ExitCode);
		return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
	}

	[Fact]
	public void TheHostStartsTheBridgeAndCallsTheRegisteredCallbacks()
	{
		string[] lines = RunHost("ChooseCamera\nCreateCameraDriver ASCOM.Simulator.Camera\nGetIntegerParameter 0 2\n"
			+ "StartImageExposure 0 1.0 1 2 1 2 2\nGetImage 0 2 2\n"
			+ "CreateFilterWheelDriver ASCOM.Simulator.FilterWheel\nEnumFilterNames 0 2\n"
			+ "CreateDomeDrive ASCOM.Simulator.Dome\nDomeCommand 11 123.5\nDomeGetValue 1\n"
			+ "CreateFocuserDrive ASCOM.Simulator.Focuser\nFocuserGetIntegerParameter 7\n"
			+ "CreateTeleDriver ASCOM.Simulator.Telescope\nEnumerateSpeed 2\nCommandReal 1 1.5707963267948966 -0.5235987755982988\n"
			+ "CommandCard 7 0\nTeleGetIntegerParameter 1006\nTeleGetState\n");
		// The regex keeps the name and the next seven fields of the TeleGetState reply, and puts
		// ST in place of the eighth, a time that changes on every run.
		Assert.Equal(new[] {
			"ChooseCamera \"ASCOM.Simulator.Camera\"",
			"CreateCameraDriver 1 0",
			"GetIntegerParameter 1 6",
			"StartImageExposure 1",
			"GetImage 1 1402 1403 | 1302 1303",
			"CreateFilterWheelDriver 1 0",
			"EnumFilterNames 1 \"Blue\" 0 10",
			"CreateDomeDrive 1",
			"DomeCommand",
			"DomeGetValue 1 123.5",
			"CreateFocuserDrive 1",
			"FocuserGetIntegerParameter 1 5000",
			"CreateTeleDriver 1",
			"EnumerateSpeed 1 \"Speed 3 (2.00)\"",
			"CommandReal 1",
			"CommandCard 1",
			"TeleGetIntegerParameter 1 0",
			"TeleGetState 1 1.570796327 -0.5235987756 0 0 0 0 ST 0 1 0 0",
		}, lines.Select(l => Regex.Replace(l, "^(TeleGetState( \\S+){7}) (\\d+)", m => m.Groups[1] + " ST")));
		// Field 8 of the raw reply is that time; read as a UTC file time, it must fall within the
		// last minute.
		long st = long.Parse(lines[^1].Split(' ')[8]);
		Assert.InRange(DateTime.FromFileTimeUtc(st), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
	}
}
