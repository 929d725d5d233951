/*
 * Shows an agreement page in the main panel's web browser and ends the phase with success when the
 * user has ticked the agree checkbox and clicks Next. Initialize hides the task list, shows the
 * browser panel, and fails when the subclass asks for a network check and the check fails. Run
 * disables the browser panel, shows a wait dialog and asks the base class to load the page; a load
 * failure ends the phase with Fail. getHtmlElementsOnAgreement finds the Open button, the agree
 * checkbox and the Next button by id and attaches their click handlers. The subclass decides
 * whether to check the network and what the Open button does.
 */
using System;
using System.Windows.Forms;
using DranoLor.Common;
using WinUpGrd.General;
using WinUpGrd.Properties;

namespace WinUpGrd.FormMainFunctions
{
	abstract class FormPhaseOnAskAgreementCommon : FormPhaseCommonWebBrowser
	{
		//------------------------------------------------------------------------------------------
		//属性

		protected AgreementHtmlElements agreementHtmlElements = new AgreementHtmlElements();

		/// <summary>
		/// Holds the page elements found by id: Button_Open, Button_Next and Checkbox_Agree.
		/// </summary>
		protected class AgreementHtmlElements
		{
			public HtmlElement button_open;
			public HtmlElement button_next;
			public HtmlElement checkbox_agree;
		}


		//------------------------------------------------------------------------------------------
		//メソッド

		public FormPhaseOnAskAgreementCommon(AppContext _appContext)
			: base(_appContext)
		{
		}


		public override Boolean Initialize()
		{

			appContext.FormElements.panel_taskList.Visible = false;
			appContext.FormElements.panel_webBrowser.Visible = true;

			appContext.FormElements.label_current_task_taskList.Text = Resources.TaskAskAgreement;

			cancelBreakPhaseSoon = true;

			// Onlineの場合はサーバー等へのアクセスチェック.
			if (needCheckNetwork())
			{
				if (checkNetworkAvailable() == false)
				{
					return false;
				}
			}
			return true;
		}


		public override void onClick_cancel()
		{
			debugLog.OutWithTag(this, 10, "on Click Cancel");

			// Ends the phase with Abort at once, whatever state the page is in.
			phaseEnd(PhaseResult.Abort);
		}

		public override void Run()
		{
			debugLog.OutWithTag(this, 10, "Start phase.");

			askAgreement();
		}


		void askAgreement()
		{

			appContext.FormElements.panel_webBrowser.Enabled = false;
			showWaitDialog();

			// Set back to zero before every page load.
			nTryToGetFormElements = 0;
			if (setHtmlResourceOnMainPanel() == false)
			{
				phaseEnd(PhaseResult.Fail);
			}
		}

		abstract protected Boolean needCheckNetwork();

		/// <summary>
		/// Collects the elements into a temporary object and stores it only when
		/// checkNeedHtmlElement accepts it. When that check fails, the elements found before are
		/// kept and false is returned. Click handlers are attached as soon as each element is
		/// found, even if the check then fails.
		/// </summary>
		protected override Boolean getHtmlElementsOnAgreement()
		{
			AgreementHtmlElements tmpAgreementHtmlElements = new AgreementHtmlElements();
			HtmlElementCollection htmlElements;
			try
			{
				htmlElements = appContext.FormElements.webBrowser_mainPanel.Document.All;
			}
			catch
			{
				return false;
			}
			// If more than one element has the same id, the last one in document order is kept.
			foreach (HtmlElement element in htmlElements)
			{
				if (element.Id == "Button_Open")
				{
					tmpAgreementHtmlElements.button_open = element;
					tmpAgreementHtmlElements.button_open.Click += new HtmlElementEventHandler(myHandlerClickOnButtonOpen);
				}
				if (element.Id == "Checkbox_Agree")
				{
					tmpAgreementHtmlElements.checkbox_agree = element;
					tmpAgreementHtmlElements.checkbox_agree.Click += new HtmlElementEventHandler(myHandlerClickOnCheckboxAgree);
				}
				if (element.Id == "Button_Next")
				{
					tmpAgreementHtmlElements.button_next = element;
					tmpAgreementHtmlElements.button_next.Click += new HtmlElementEventHandler(myHandlerClickOnButtonNext);
				}
			}
			if (checkNeedHtmlElement(tmpAgreementHtmlElements) == true)
			{
				agreementHtmlElements = tmpAgreementHtmlElements;
				return true;
			}
			return false;
		}

		/// <summary>
		/// By default, all three elements must be present; a subclass can override this to require
		/// fewer or other elements.
		/// </summary>
		protected virtual Boolean checkNeedHtmlElement(AgreementHtmlElements agreementHtmlElements)
		{
			if ((agreementHtmlElements.button_open == null) ||
				(agreementHtmlElements.checkbox_agree == null) ||
				(agreementHtmlElements.button_next == null))
			{
				return false;
			}
			return true;
		}


		protected virtual void clearHtmlElement()
		{
			agreementHtmlElements.button_open = null;
			agreementHtmlElements.checkbox_agree = null;
			agreementHtmlElements.button_next = null;
		}

		void myHandlerClickOnCheckbox(Object o, EventArgs ea)
		{
			String tmp = agreementHtmlElements.checkbox_agree.GetAttribute("checked");
			// Compares the attribute as the string "True", so any other value, including an empty
			// one, disables Next.
			if (tmp == "True")
			{
				debugLog.OutWithTag(this, 10, "Click checkbox button on webBrowser, switch to enable.");
				agreementHtmlElements.button_next.Enabled = true;
			}
			else
			{
				debugLog.OutWithTag(this, 10, "Click checkbox button on webBrowser, switch to disable.");
				agreementHtmlElements.button_next.Enabled = false;
			}
		}

		void myHandlerClickOnCheckboxAgree(Object o, EventArgs ea)
		{
			debugLog.OutWithTag(this, 10, "Click agree button on webBrowser.");
			// Each click on the checkbox sets Next to enabled or disabled, according to the
			// checkbox's state after the click.
			String tmp = agreementHtmlElements.checkbox_agree.GetAttribute("checked");
			if (tmp == "True")
			{
				agreementHtmlElements.button_next.Enabled = true;
			}
			else
			{
				agreementHtmlElements.button_next.Enabled = false;
			}
		}

		void myHandlerClickOnButtonNext(Object o, EventArgs ea)
		{
			debugLog.OutWithTag(this, 10, "Click next button on webBrowser.");
			String tmp = agreementHtmlElements.checkbox_agree.GetAttribute("checked");
			// Checks the checkbox again, so clicking Next while the box is unticked does nothing.
			if (tmp == "True")
			{
				phaseEnd(PhaseResult.Success);
			}
		}

		void myHandlerClickOnButtonOpen(Object o, EventArgs ea)
		{
			debugLog.OutWithTag(this, 10, "Click open button on webBrowser.");
			onMyHandlerClickOnButtonOpen();
		}

		abstract protected void onMyHandlerClickOnButtonOpen();
	}
}
