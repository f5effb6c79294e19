/*
 * Carries one user, device and pick-to location id alongside a list of task entries; the list
 * starts empty.
 */
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class CommitReplenTasksData
{
    public int UserId { get; set; }

    public int DeviceId { get; set; }

    public int PickToLocationId { get; set; }

    public List<CommitReplenTaskEntity> Tasks { get; set; } = [];
}
