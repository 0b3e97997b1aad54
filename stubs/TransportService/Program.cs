// Stand-in for the remote transport service, which can't be had here; see TransportServiceApp.
TransportService.TransportServiceApp.Build(args).Run();
