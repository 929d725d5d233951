/*
 * Lists the flow phases in order; FlowOnMax comes last, after FlowOnEnd, with value 7.
 */
namespace WinUpGrd.General
{
    public enum HeaderPhase
    {
        FlowOnInitialize,
        FlowOnUpdateSid,
        FlowOnDownload,
        FlowOnUpdateModulesMandatory,
        FlowOnUpdateModulesCommon,
        FlowOnUpdateSelectedOption,
        FlowOnEnd,
        FlowOnMax
    }
}
