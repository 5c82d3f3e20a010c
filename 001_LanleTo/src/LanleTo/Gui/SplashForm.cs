/*
 * Shows a full-screen splash while a worker thread checks, creates or updates the database and
 * then picks the UI language. The nested Logic class does that work in LoadProcedure and reports
 * through three events. The form subscribes to them in its constructor, starts the thread on Load,
 * and each handler moves the call back to the UI thread with Invoke. When the procedure signals
 * its end, the form stops the animator and closes itself.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Data;
using LanleTo.Core.Localization;
using LanleTo.Core.Persistence;



namespace LanleTo.Gui {
	public partial class SplashForm : LocalizedForm	{
		Header header;
		ProgressBar pbar;
		Label lblStatus;
		Animator animator;

        /// <summary>
        /// Owned by this form; its events are raised on the worker thread, not on the UI thread.
        /// </summary>
        Logic logic;

		/// <summary>
		/// Handlers are attached here, before Load can start the thread, so the form catches every
		/// event the procedure raises.
		/// </summary>
		public SplashForm() {
            logic = new Logic();
            logic.LoadProcedureEndedEvent += new Logic.LoadProcedureEndedHandler(Logic_LoadProcedureEnded);
            logic.ProgressNextedEvent += new Logic.ProgressNextedHandler(Logic_ProgressNexted);
            logic.StatusTextChangedEvent += new Logic.StatusTextChangedHandler(Logic_StatusTextChanged);

			InitializeComponent();
            
			UpdateResources();
		}

        private void SplashForm_Load(object sender, EventArgs e) {
			// Each path through LoadProcedure raises progress three times (188, 193, 215 or 199,
			// 203, 215), so the bar ends at 3 of this 4.
			pbar.Maximum = 4 ;

			
			// Started from Load, once the form exists, so the handlers' Invoke calls have a window
			// to marshal onto.
			new Thread(logic.LoadProcedure).Start();
        }

        #region EventHandlers

        public void Logic_StatusTextChanged(string text) {
            // Invoke is synchronous, so the worker waits until the label is updated and status
            // texts appear in the order they were raised.
            if (InvokeRequired) {
                Logic.StatusTextChangedHandler h = new Logic.StatusTextChangedHandler(Logic_StatusTextChanged);
                Invoke(h, new object[] { text });
            }
            else {
                // Restarts the animation if it was stopped; the designer sets it running from the
                // start.
                if (!animator.Started)
                    animator.Started = true;
                lblStatus.Text = text;
            }
        }

        public void Logic_ProgressNexted() {
            if (InvokeRequired) {
                Logic.ProgressNextedHandler h = new Logic.ProgressNextedHandler(Logic_ProgressNexted);
                Invoke(h);
            }
            else
                pbar.Value += 1;
        }

        public void Logic_LoadProcedureEnded() {
            if (InvokeRequired) {
                Logic.LoadProcedureEndedHandler h = new Logic.LoadProcedureEndedHandler(Logic_LoadProcedureEnded);
                Invoke(h);
            }
            else {
                // The worker stays blocked in Invoke until this branch returns, then LoadProcedure
                // finishes and the thread exits.
                animator.Started = false;

                Close();
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// LoadProcedure runs once per splash: first the database check, then the language choice,
        /// then the end event.
        /// </summary>
        class Logic {
            public delegate void StatusTextChangedHandler(string text);
            public delegate void ProgressNextedHandler();
            public delegate void LoadProcedureEndedHandler();

            #region Events

            public event StatusTextChangedHandler StatusTextChangedEvent;
            public event ProgressNextedHandler ProgressNextedEvent;
            public event LoadProcedureEndedHandler LoadProcedureEndedEvent;

            #endregion

            public void LoadProcedure() {
                #region DataBase

                FireStatusTextChanged(Utility.Tr("ServiceLogic_sts5", "Checking Database ..."));
                // A missing database is created and then populated, and only that path skips the
                // build check below.
                if (!DB.ExistsDB()) {
                    FireProgressNexted();

                    FireStatusTextChanged(Utility.Tr("ServiceLogic_sts6", "Database doesn't exists. Creation ..."));
                    DB.CreateDB();

                    FireProgressNexted();

                    FireStatusTextChanged(Utility.Tr("ServiceLogic_sts7", "Database Population in progress ..."));
                    DB.InstallDB();
                }
                else {
                    FireProgressNexted();

                    FireStatusTextChanged(Utility.Tr("ServiceLogic_sts10", "Checking Database Version ..."));
                    String build = DBConfig.get("_build_of_");
                    FireProgressNexted();

                    // A missing or empty "_build_of_" value is the only case that runs
                    // DB.UpdateDB; any other value leaves the database as it is.
                    if (build == null || build == string.Empty) {
                        FireStatusTextChanged(Utility.Tr("ServiceLogic_sts11", "Updating Database"));
                        DB.UpdateDB();
                    }
                }





                FireProgressNexted();
                FireStatusTextChanged(Utility.Tr("ServiceLogic_sts8", "Connection to Database ..."));
                DB db = DB.Instance;


                FireStatusTextChanged(Utility.Tr("ServiceLogic_sts9", "Fetching Language ..."));

                String lang = DBConfig.get("lang");
                // With no stored language, the device UI culture decides: its own language, else
                // its parent's, else English. Its name is then stored, so later starts take the
                // else branch.
                if (lang == null) {
                    CultureInfo ci = CultureInfo.CurrentUICulture;
                    Language l = Languages.GetLanguage(ci) ?? Languages.GetLanguage(ci.Parent) ?? Languages.GetLanguage("en");
                    ServiceLogic.SetLanguage(l);
                    DBConfig.set("lang", ResourceManager.Instance.Culture.Name);
                }
                else {
                    // A stored name that matches no known language leaves the current language
                    // unchanged and the stored value as it is.
                    Language l = Languages.GetLanguage(lang);
                    if (l != null)
                        ServiceLogic.SetLanguage(l);
                }

                #endregion

                FireLoadProcedureEnded();
            }

            #region FireEvent

            /// <summary>
            /// Raises the event only when a handler is attached; with none, the status text is
            /// dropped.
            /// </summary>
            void FireStatusTextChanged(String text) {
                if (StatusTextChangedEvent != null)
                    StatusTextChangedEvent(text);
            }

            void FireProgressNexted() {
                if (ProgressNextedEvent != null)
                    ProgressNextedEvent();
            }

            void FireLoadProcedureEnded() {
                if (LoadProcedureEndedEvent != null)
                    LoadProcedureEndedEvent();
            }

            #endregion
        }

        #endregion
    }
}
