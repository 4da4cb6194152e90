using Windows.Storage.Streams;

namespace Valnovan.Monitoring.Agent.Model;

public sealed partial record PackagingLogo;
