// Stand-in for ModernWpfUI's TypedEventHandler (the package is not served here): an event handler with a typed sender.
namespace ModernWpf;

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
