/*
 * Checks that accepting each of the three agreement pages advances the saved project by one
 * status. For each page a new Wizard saves the project at the page's status and runs the page with
 * a callback that ends the phase with Success. The test then compares the saved progress with the
 * next status.
 */
using System;
using System.Reflection;
using WinUpGrd.FormMainFunctions;
using WinUpGrd.General;
using Xunit;

namespace WinUpGrd.Tests
{
    public class AgreementTests
    {
        /// <summary>
        /// What the page's Next button does once the box is checked; the pages cannot be clicked
        /// here, as Mono's browser control renders nothing.
        /// </summary>
        static void agreed(FormPhaseCommon phase)
        {
            // The method is found by its name string, so renaming phaseEnd makes GetMethod return
            // null, and Invoke then throws NullReferenceException.
            typeof(FormPhaseCommon).GetMethod("phaseEnd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(phase, new object[] { PhaseResult.Success });
        }

        [Fact]
        public void EachAgreedPageSavesTheNextStep()
        {
            // Each tuple holds the saved status, a factory for the page and the status expected
            // after agreement.
            var pages = new[]
            {
                Tuple.Create(ProjectDefData.ProjectStatus.Prjst00NotOperated, (Func<AppContext, FormPhaseCommon>)(context => new FormPhaseOnLicenseAgreement(context)), ProjectDefData.ProjectStatus.Prjst02ConfirmationAgreement),
                Tuple.Create(ProjectDefData.ProjectStatus.Prjst02ConfirmationAgreement, (Func<AppContext, FormPhaseCommon>)(context => new FormPhaseOnShowProjectConfirmation(context)), ProjectDefData.ProjectStatus.Prjst03StartAgreement),
                Tuple.Create(ProjectDefData.ProjectStatus.Prjst03StartAgreement, (Func<AppContext, FormPhaseCommon>)(context => new FormPhaseOnStartProjectAgreement(context)), ProjectDefData.ProjectStatus.Prjst04CheckCompletedProcess),
            };
            foreach (var page in pages)
            {
                // A new Wizard for each page keeps progress from one page out of the next.
                Wizard wizard = new Wizard();
                wizard.SaveProjectAt(page.Item1);
                PhaseEventArgs result = wizard.RunPhase(page.Item2, Wizard.AllLists, agreed);
                Assert.Equal(PhaseResult.Success, result.Result);
                Assert.Equal(page.Item3, wizard.SavedProject().ProjectProgress);
            }
        }
    }
}
