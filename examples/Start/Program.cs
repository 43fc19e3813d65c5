// The host's part: the stand-in Android device launches the app's MainLauncher activity and is
// driven from standard input. With --mock the app runs on its mock data store.
using System;
using System.Linq;

Percorsi.App.UseMockDataStore = args.Contains("--mock");
return Android.StandinDevice.Launch(typeof(Percorsi.Droid.MainActivity).Assembly, Console.In, Console.Out);
