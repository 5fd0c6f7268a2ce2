/*
 * Pushes locally changed custom node ids to the remote service one at a time. Prepare reads the
 * pending changes and sets the expected count, then returns a function that does the sequential
 * sync when it is called.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Services;

namespace BrilaNor.Core.Data.Sync.Upload;

public class CustomNodeIdUploader : ICustomNodeIdUploader
{
    private readonly ISQLiteCustomNodeIdRepository customNodeIdRepository;
    private readonly ICustomNodeIdService service;
    private readonly ILogger logger;

    public CustomNodeIdUploader(
        ICustomNodeIdService service,
        ISQLiteCustomNodeIdRepository customNodeIdRepository,
        ILogger logger)
    {
        this.service = service;
        this.customNodeIdRepository = customNodeIdRepository;
        this.logger = logger;
    }

    public async Task<Func<Task>> Prepare(Progress p)
    {
        var itemsToSync = await customNodeIdRepository.GetLocalChanges();
        p.ExpectedCount = itemsToSync.Count;

        return async () =>
        {
            foreach (var item in itemsToSync)
            {
                try
                {
                    await service.SyncToRemote(item);
                    // Progress moves only after a successful sync, so a failure keeps the fraction
                    // below 1.
                    p.Increment();
                }
                catch (Exception e)
                {
                    // A failure is logged and the loop goes on with the next item. The item is not
                    // cleared here.
                    logger
                        .WithParam("assetId", item.NodeId)
                        .Error(e, "failed to PUT asset with new customNodeId");
                }
            }
        };
    }
}
