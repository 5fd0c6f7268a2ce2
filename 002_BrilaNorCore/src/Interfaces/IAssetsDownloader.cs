/*
 * Downloads assets for one plant by id, reporting progress and state changes per plant id. It
 * exposes whether a download runs, the current plant id, cancellation, and per-plant state and
 * progress queries.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Interfaces
{
    using global::BrilaNor.Core.Models;

    public interface IAssetsDownloader
    {
        public Action<string, float>? OnProgressUpdated { get; set; }
        public Action<string, PlantDownloadState>? OnStateChanged { get; set; }
        public bool IsDownloading { get; }
        public string? CurrentPlantId { get; }
        public Task<bool> DownloadAssetsForPlant(string plantId);
        public void Cancel();
        public PlantDownloadState GetDownloadStateForPlant(string plantId);
        public float GetProgressForPlant(string plantId);
    }
}
