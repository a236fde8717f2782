/*
 * Derives from CommandSetFactory without adding anything: the constructor only forwards the
 * service provider, and InitializeCommandsAsync only awaits the base implementation, so no
 * commands of its own are registered.
 */
using System;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Extensibility.Commands;

namespace GitLineCodeLens;

/// <summary>
/// Extension entry point for VisualStudio.Extensibility extensibility.
/// </summary>
public class ExtensionEntrypointCommandSet : CommandSetFactory
{

    public ExtensionEntrypointCommandSet(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <inheritdoc />
    public override async Task InitializeCommandsAsync(CommandSet commandSet)
    {
        await base.InitializeCommandsAsync(commandSet);

    }
}
