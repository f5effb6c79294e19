/*
 * Automation device with a conveyor type and direction, plus running totals: totes scanned and
 * orders processed as integers, and operating hours as a double.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Conveyor : AutomationDevice
{
    public ConveyorType ConveyorType { get; set; }
    public ConveyorDirection Direction { get; set; }

    public int TotalTotesScanned { get; set; }
    public int TotalOrdersProcessed { get; set; }
    public double TotalOperatingHours { get; set; }
}
