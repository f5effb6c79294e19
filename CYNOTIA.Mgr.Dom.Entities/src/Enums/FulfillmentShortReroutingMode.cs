namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentShortReroutingMode
{
    //WE NEED ONE THAT IS IMMEDIATELY REPLACING THE PICK - FASTER
    //WHERE WE WAIT AND SEE WHEN THE DAILY REPORT COMES UP
    //WHERE WE ATTEMPT THEN ESCALATE TO THE OPERATOR TO SUBSTITUTE OR REASSIGN
    ImmediateReplace,
    /// <summary>
    /// These two follow ImmediateReplace at 1 and 2, so an unset mode replaces the pick at once.
    /// </summary>
    WaitForDailyReport,
    EscalateToOperator
}
