// Stand-in for MetroLog: TalviBex has `using MetroLog;` (PdfViewModel.cs) and uses nothing from it,
// so this holds one type of the real library's namespace, and nothing else, so that the import
// compiles. (Not LogLevel or ILogger: PdfViewModel takes LogLevel from Microsoft.Extensions.Logging.)
namespace MetroLog;

public interface ILogManager
{
}
