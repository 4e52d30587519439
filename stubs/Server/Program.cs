// Stand-in for the app's API server: starts it (http://127.0.0.1:5080 unless --urls says otherwise).
TalviBex.Server.ServerApp.Build(args).Run();
