/*
 * Carries one count a picker made for an item at a location, with device, user and source details.
 * Only UpdatedBy gets a non-null default, so Group stays null unless set.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class CountByPicker
{
    public int LocationId { get; set; }
    public int ItemId { get; set; }
    public int DeviceId { get; set; }
    public int UserId { get; set; }
    public int QuantityCounted { get; set; }
    public string UpdatedBy { get; set; }
    public string Group { get; set; }
    public WorkQueueTaskCreatedSource CreatedSource { get; set; }

    public CountByPicker()
    {
        UpdatedBy = string.Empty;
    }
}
