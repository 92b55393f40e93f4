namespace ControllerAssignmentWizard
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ControllerAssignmentWizard.Resources;
    using Microsoft.Win32;
    using Calrevel.Vallara.Net.Discovery;

    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : Window
    {
        private ControllerViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardWindow"/> class.
        /// </summary>
        public WizardWindow()
        {
            this.InitializeComponent();
            this.viewModel = this.DataContext as ControllerViewModel;
        }

        /// <summary>
        /// Event Handler to Maneuver the GUI.
        /// </summary>
        /// <param name="sender">This parameter represents the Window_MouseDown.</param>
        /// <param name="e">This event represents the events arguments Window_MouseDown.</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press drags the window, since the window has no system title bar.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Event handler for next and back button clicked.
        /// </summary>
        /// <param name="sender">This is the wizard for clicking next and back button.</param>
        /// <param name="e">This event represents the wizard page selected.</param>
        private void wizard_PageSelected(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // Each selection page restarts listening and replaces SelectedNode with an empty
            // identity, so nothing chosen on a page visited earlier carries into this one.
            this.viewModel.StartListening();
            this.viewModel.SelectedNode = new DiscoveryIdentity();
            // Next stays off until something is picked in the list; the SelectionChanged handlers
            // turn it back on.
            e.NewSelectedPage.NextButtonEnabled = false;
            if (e.NewSelectedPage == this.assignController)
            {
                this.AssignToID.Text = string.Empty;
                this.AssignToIP.Text = string.Empty;
                this.AssignToSubnet.Text = string.Empty;
                this.AssignToGateway.Text = string.Empty;
                this.AssignToDNS.Text = string.Empty;
            }
            else if (e.NewSelectedPage == this.unassignController)
            {
                this.UnassignID.Text = string.Empty;
                this.UnassignIP.Text = string.Empty;
                this.UnassignName.Text = string.Empty;
                this.UnAssignToSubnet.Text = string.Empty;
                this.UnAssignToGateway.Text = string.Empty;
                this.UnAssignToDNS.Text = string.Empty;
            }
            else if (e.NewSelectedPage == this.changeController)
            {
                this.ChangeID.Text = string.Empty;
                this.ChangeIP.Text = string.Empty;
                this.ChangeName.Text = string.Empty;
                this.ChangeToSubnet.Text = string.Empty;
                this.ChangeToGateway.Text = string.Empty;
                this.ChangeToDNS.Text = string.Empty;
            }
        }

        /// <summary>
        /// Event handler for Assign, Unassign, Change and Finish.
        /// </summary>
        /// <param name="sender">This is the wizard event for Assign, Unassign, Change and Finish.</param>
        /// <param name="e">This event represents the wizard page selected.</param>
        private async void wizard_DoAction(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            e.OldSelectedPage.ToString();

            // The TextChanged handlers are taken off while the fields are cleared and filled in,
            // so filling them from the selected node does not enable or disable any text box. They
            // go back on once the try block ends, whether or not it failed.
            this.SetName.TextChanged -= this.SetName_TextChanged;
            this.SetIP.TextChanged -= this.SetNetwork_TextChanged;
            this.SetGateway.TextChanged -= this.SetNetwork_TextChanged;
            this.SetDNS.TextChanged -= this.SetNetwork_TextChanged;
            this.SetSubnet.TextChanged -= this.SetNetwork_TextChanged;

            this.SetName.Text = string.Empty;
            this.SetIP.Text = string.Empty;
            this.SetGateway.Text = string.Empty;
            this.SetDNS.Text = string.Empty;
            this.SetSubnet.Text = string.Empty;

            try
            {
                if (e.OldSelectedPage == this.assignController)
                {
                    // The list's selection is stored as the view model's SelectedNode; the final
                    // pages and the apply step read it from there later.
                    var assignedNode = this.viewModel.SelectedNode = this.NodeList.SelectedItem as DiscoveryIdentity;
                    if (assignedNode != null)
                    {
                        // With the Canvas at offset 32 the grid moves down to make room for the
                        // status text; the change path uses 0 and clears that text.
                        this.updateText.SetValue(Canvas.TopProperty, 32d);

                        bool assigned = false;
                        // Each attempt returns whether the controller took the assignment; at most
                        // five attempts are made, and if all five return false the wizard goes
                        // back to the selection page, as after an error.
                        for (int i = 0; i < 5 && !assigned; ++i)
                        {
                            assigned = await this.viewModel.AssignController(assignedNode);
                        }

                        if (!assigned)
                            throw new InvalidOperationException("The node did not take the controller role.");

                        this.updateDescription.Text = WizardResources.labelSuccess;

                        // The final page and the Back target are set at this point, since one
                        // update page is shared by assign, unassign and change.
                        this.updateController.NextPage = "finalAssigned";
                        this.updateController.PreviousPage = "assignController";
                        this.wizard.NextButtonText = WizardResources.captionFinish;

                        this.SetName.Text = assignedNode.HostName;
                        this.SetIP.Text = assignedNode.IPv4Address.ToString();
                        this.SetGateway.Text = assignedNode.DefaultGateway?.ToString();
                        this.SetDNS.Text = assignedNode.PrimaryDNS?.ToString();
                        this.SetSubnet.Text = assignedNode.Subnet?.ToString();
                    }
                    else
                    {
                        // With no controller selected, setting NewSelectedPage back to the old
                        // page keeps the wizard on the selection page.
                        e.NewSelectedPage = e.OldSelectedPage;
                    }
                }
                else if (e.OldSelectedPage == this.unassignController)
                {
                    var unassignedNode = this.viewModel.SelectedNode = this.ControllerList.SelectedItem as DiscoveryIdentity;
                    if (unassignedNode != null)
                    {
                        this.updateText.SetValue(Canvas.TopProperty, 32d);

                        bool unassigned = false;
                        // Same five-attempt limit as assign; the success text below is shown only
                        // when an attempt returned true.
                        for (int i = 0; i < 5 && !unassigned; ++i)
                        {
                            unassigned = await this.viewModel.UnAssignController(unassignedNode);
                        }

                        if (!unassigned)
                            throw new InvalidOperationException("The controller did not give up its role.");

                        this.updateDescription.Text = WizardResources.labelDeactivateSuccess;
                        this.updateController.NextPage = "finalUnassigned";
                        this.updateController.PreviousPage = "unassignController";
                        this.wizard.NextButtonText = WizardResources.captionFinish;
                    }
                    else
                    {
                        e.NewSelectedPage = e.OldSelectedPage;
                    }
                }
                else if (e.OldSelectedPage == this.changeController)
                {
                    var changeNode = this.viewModel.SelectedNode = this.ChangeControllerList.SelectedItem as DiscoveryIdentity;
                    if (changeNode != null)
                    {
                        this.updateText.SetValue(Canvas.TopProperty, 0d);
                        this.updateDescription.Text = string.Empty;

                        this.updateController.NextPage = "finalChanged";
                        this.updateController.PreviousPage = "changeController";
                        this.wizard.NextButtonText = WizardResources.captionFinish;

                        this.SetName.Text = changeNode.HostName;
                        this.SetIP.Text = changeNode.IPv4Address.ToString();
                        this.SetGateway.Text = changeNode.DefaultGateway?.ToString();
                        this.SetDNS.Text = changeNode.PrimaryDNS?.ToString();
                        this.SetSubnet.Text = changeNode.Subnet?.ToString();
                    }
                    else
                    {
                        e.NewSelectedPage = e.OldSelectedPage;
                    }
                }
            }
            catch (Exception)
            {
                // The wizard has already shown this page by the time an awaited call fails, so it
                // is sent back to the selection page.
                e.NewSelectedPage = e.OldSelectedPage;
                ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute(e.OldSelectedPage, this.wizard);
            }
            finally
            {
                this.SetName.TextChanged += this.SetName_TextChanged;
                this.SetIP.TextChanged += this.SetNetwork_TextChanged;
                this.SetGateway.TextChanged += this.SetNetwork_TextChanged;
                this.SetDNS.TextChanged += this.SetNetwork_TextChanged;
                this.SetSubnet.TextChanged += this.SetNetwork_TextChanged;
            }
        }

        /// <summary>
        /// Event handler for unassign button.
        /// </summary>
        /// <param name="sender">This is the unassign button click event.</param>
        /// <param name="e">This is the unassign button click event routed event argument.</param>
        private void buttonUnassignClicked(object sender, RoutedEventArgs e)
        {
            ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute("unassignController", this.wizard);
        }

        /// <summary>
        /// Event handler for assign button.
        /// </summary>
        /// <param name="sender">This is the assign button click event.</param>
        /// <param name="e">This is the assign button click event routed event argument.</param>
        private void buttonAssignClicked(object sender, RoutedEventArgs e)
        {
            ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute("assignController", this.wizard);
        }

        /// <summary>
        /// Event handler for Change IP Address button.
        /// </summary>
        /// <param name="sender">This is the Change IP Address button clicked event.</param>
        /// <param name="e">This is the Change IP Address button clicked event routed event argument.</param>
        private void buttonChangeClicked(object sender, RoutedEventArgs e)
        {
            ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute("changeController", this.wizard);
        }

        /// <summary>
        /// Event handler for listbox selected item.
        /// </summary>
        /// <param name="sender">This is the listbox selection changed object.</param>
        /// <param name="e">This is the listbox selection changed event arg.</param>
        private void ListBoxAssignSelected(object sender, RoutedEventArgs e)
        {
            DiscoveryIdentity assignedNode = this.NodeList.SelectedItem as DiscoveryIdentity;

            if (assignedNode != null)
            {
                this.AssignToID.Text = assignedNode.SerialNumber;
                this.AssignToIP.Text = assignedNode.Address.ToString();
                // Subnet, DNS and gateway may be null on a node that is not assigned yet, which
                // leaves the field empty.
                this.AssignToSubnet.Text = assignedNode.Subnet?.ToString();
                this.AssignToDNS.Text = assignedNode.PrimaryDNS?.ToString();
                this.AssignToGateway.Text = assignedNode.DefaultGateway?.ToString();
                this.assignController.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// Event handler for listbox selected item.
        /// </summary>
        /// <param name="sender">This is the listbox selection changed object.</param>
        /// <param name="e">This is the listbox selection changed event arg.</param>
        private void ListBoxUnassignSelected(object sender, RoutedEventArgs e)
        {
            DiscoveryIdentity unassignedNode = this.ControllerList.SelectedItem as DiscoveryIdentity;

            if (unassignedNode != null)
            {
                // The subnet, gateway and DNS fields are cleared first, so a node with null values
                // does not show what the previous node had.
                this.UnAssignToSubnet.Text = string.Empty;
                this.UnAssignToGateway.Text = string.Empty;
                this.UnAssignToDNS.Text = string.Empty;

                this.UnassignID.Text = unassignedNode.SerialNumber;
                this.UnassignIP.Text = unassignedNode.Address.ToString();
                this.UnassignName.Text = unassignedNode.HostName;
                // DNS, gateway and subnet may be null on a node that is not assigned yet, so each
                // one is checked before ToString is called.
                if (unassignedNode.PrimaryDNS != null)
                {
                    this.UnAssignToDNS.Text = unassignedNode.PrimaryDNS.ToString();
                }

                if (unassignedNode.DefaultGateway != null)
                {
                    this.UnAssignToGateway.Text = unassignedNode.DefaultGateway.ToString();
                }

                if (unassignedNode.Subnet != null)
                {
                    this.UnAssignToSubnet.Text = unassignedNode.Subnet.ToString();
                }

                this.unassignController.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// Event handler for listbox selected item.
        /// </summary>
        /// <param name="sender">This is the listbox selection changed object.</param>
        /// <param name="e">This is the listbox selection changed event arg.</param>
        private void ListBoxChangeSelected(object sender, RoutedEventArgs e)
        {
            DiscoveryIdentity modifyNode = this.ChangeControllerList.SelectedItem as DiscoveryIdentity;

            if (modifyNode != null)
            {
                this.ChangeToSubnet.Text = string.Empty;
                this.ChangeToGateway.Text = string.Empty;
                this.ChangeToDNS.Text = string.Empty;

                this.ChangeID.Text = modifyNode.SerialNumber;
                this.ChangeIP.Text = modifyNode.Address.ToString();
                this.ChangeName.Text = modifyNode.HostName;
                this.changeController.NextButtonEnabled = true;

                if (modifyNode.PrimaryDNS != null)
                {
                    this.ChangeToDNS.Text = modifyNode.PrimaryDNS.ToString();
                }

                if (modifyNode.DefaultGateway != null)
                {
                    this.ChangeToGateway.Text = modifyNode.DefaultGateway.ToString();
                }

                if (modifyNode.Subnet != null)
                {
                    this.ChangeToSubnet.Text = modifyNode.Subnet.ToString();
                }
            }
        }

        /// <summary>
        /// Event Handler for slider.
        /// </summary>
        /// <param name="sender">This represents the slider.</param>
        /// <param name="e">This represent the slider value change.</param>
        private async void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider only snaps to 0 or 1, so 1 means blinking on and 0 means off.
            bool blinkOn = e.NewValue == 1;
            Slider sliderBlink = sender as Slider;

            // Each slider's DataContext is the DiscoveryIdentity for its list row, so this is the
            // controller that should blink.
            DiscoveryIdentity targetNode = sliderBlink.DataContext as DiscoveryIdentity;
            if (targetNode != null)
            {
                await this.viewModel.sendBlinkMessage(targetNode, blinkOn);
            }
        }

        /// <summary>
        /// Eventhandler for the control to display Web Manager panel.
        /// </summary>
        /// <param name="sender">This is the control that will display the Web Manager panel.</param>
        /// <param name="e">This is the MouseButton argument to display Web Manager panel.</param>
        private void WebManager_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.viewModel.LoadWebManager();
        }

        /// <summary>
        /// Event Handler for close button.
        /// </summary>
        /// <param name="sender">This object represent the close button.</param>
        /// <param name="e">This object represent the route events listener for close button.</param>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // The close buttons end the whole application, not only this window.
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Shows a dialog to select where a textfile would be saved.
        /// </summary>
        /// <param name="sender">This object rpresent the save textbox contain.</param>
        /// <param name="e">This object represent MouseButtonEventArgs.</param>
        private void saveTextFile(object sender, MouseButtonEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "txt files (*.txt)|*.txt|" + WizardResources.filterAllFiles + " (*.*)|*.*";
            // Index 2 makes the all-files entry the filter selected first.
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;

            dlg.ShowDialog();
        }

        /// <summary>
        /// To delay the execution of applying new elements to the controller.
        /// </summary>
        /// <param name="sender">This object rpresent the unselecting page in wizard.</param>
        /// <param name="e">This object represent the unselecting page in wizard event arguments.</param>
        private void updateController_Unselecting(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            bool didChange = false;

            // Settings are pushed only when the wizard is moving from this page to one of the
            // three final pages; going Back falls through and applies nothing.
            if (e.NewSelectedPage == this.finalAssigned || e.NewSelectedPage == this.finalUnassigned || e.NewSelectedPage == this.finalChanged)
            {
                // A blank or whitespace-only name is skipped, so the controller's current name is
                // left as it is. The messages are not awaited: the wizard reads e.Cancel and
                // e.NewSelectedPage as soon as this handler returns, so the redirect below must be
                // set first. WaitForChanges then waits for the node to show the change.
                if (!string.IsNullOrWhiteSpace(this.SetName.Text))
                {
                    didChange = true;
                    _ = this.viewModel.changeNodeName(this.SetName.Text);
                }

                // The network settings go out as a single call and only when all four fields hold
                // text; if any one is blank, none of IP, subnet, gateway or DNS is sent.
                if (!string.IsNullOrWhiteSpace(this.SetIP.Text) &&
                    !string.IsNullOrWhiteSpace(this.SetSubnet.Text) &&
                    !string.IsNullOrWhiteSpace(this.SetGateway.Text) &&
                    !string.IsNullOrWhiteSpace(this.SetDNS.Text))
                {
                    didChange = true;
                    _ = this.viewModel.changeIPAddress(this.SetIP.Text,
                                                             this.SetSubnet.Text,
                                                             this.SetGateway.Text,
                                                             this.SetDNS.Text);
                }

                // When neither the name nor the network settings were sent, the page change is
                // left alone and the wizard moves straight to the final page with no wait.
                if (didChange)
                {
                    var oldPage = e.OldSelectedPage;
                    var newPage = e.NewSelectedPage;

                    // The move to the final page is cancelled and the wizard is sent to the
                    // waiting page instead; the intended final page is kept in newPage so it can
                    // be shown once the controller confirms the change.
                    e.NewSelectedPage = this.waiting;
                    e.Cancel = true;
                    ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute(this.waiting, this.wizard);

                    // The text is read here, on the UI thread, because the background task must
                    // not touch the text boxes.
                    var newName = this.SetName.Text;
                    var newIP = this.SetIP.Text;

                    // WaitForChanges runs on a worker thread so the progress bar keeps animating;
                    // the continuation is scheduled on the UI context because it navigates the
                    // wizard and writes to controls.
                    Task.Factory.StartNew(() => this.viewModel.WaitForChanges(newName, newIP)).ContinueWith(t =>
                    {
                        if (t.Result)
                        {
                            ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute(newPage, this.wizard);

                            // The Set fields are cleared after the final page has been chosen, so
                            // they do not carry over if the wizard comes back to this page.
                            this.SetIP.Text = string.Empty;
                            this.SetName.Text = string.Empty;
                            this.SetSubnet.Text = string.Empty;
                            this.SetGateway.Text = string.Empty;
                            this.SetDNS.Text = string.Empty;

                            // Set the labels on the appropriate screen
                            if (newPage == this.finalAssigned)
                            {
                                this.finAssignIP.Text = this.viewModel.SelectedNode.Address.ToString();
                                this.finAssignName.Text = this.viewModel.SelectedNode.HostName;
                            }
                            else if (newPage == this.finalUnassigned)
                            {
                                this.finUnassignIP.Text = this.viewModel.SelectedNode.Address.ToString();
                                this.finUnassignName.Text = this.viewModel.SelectedNode.HostName;
                            }
                            else if (newPage == this.finalChanged)
                            {
                                this.finChangeIP.Text = this.viewModel.SelectedNode.Address.ToString();
                                this.finChangeName.Text = this.viewModel.SelectedNode.HostName;
                            }
                        }
                        else
                        {
                            // When the change is not confirmed, the wizard returns to the update
                            // page so the technician can try again.
                            ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute(oldPage, this.wizard);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        /// <summary>
        /// To enable Next button when navigate onto other page.
        /// </summary>
        /// <param name="sender">This object rpresent the updateController instance.</param>
        /// <param name="e">This object represent the updateController arguments.</param>
        private void updateController_Unselected(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // Resets the Next button text that the update page set to the finish caption.
            this.wizard.NextButtonText = WizardResources.labelNext;
        }

        /// <summary>
        /// Event Handler for final page assign.
        /// </summary>
        /// <param name="sender">This represent the finalAssigned page event.</param>
        /// <param name="e">This represent the finalAssigned page event arguments.</param>
        private void finalAssigned_Selected(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            this.finAssignID.Text = this.viewModel.SelectedNode.SerialNumber;
            this.finAssignIP.Text = this.viewModel.SelectedNode.Address.ToString();
            this.finAssignName.Text = this.viewModel.SelectedNode.HostName;
            this.wizard.FinishButtonText = WizardResources.linkWebManager;
        }

        /// <summary>
        /// Event handler for final page unassign.
        /// </summary>
        /// <param name="sender">This represent the finalUnAssign page event.</param>
        /// <param name="e">This represent the finalUnAssign page event arguments.</param>
        private void finalUnassigned_Selected(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // On the unassign result page the Finish button is relabelled to assign; its handler
            // sends the wizard to the assign page.
            this.wizard.FinishButtonText = WizardResources.labelAssign;
            this.finUnassignID.Text = this.viewModel.SelectedNode.SerialNumber;
            this.finUnassignIP.Text = this.viewModel.SelectedNode.Address.ToString();
            this.finUnassignName.Text = this.viewModel.SelectedNode.HostName;
        }

        /// <summary>
        /// Event handler for final change page.
        /// </summary>
        /// <param name="sender">This represent the finalChanged page event.</param>
        /// <param name="e">This represent the finalChanged page event arguments.</param>
        private void finalChanged_Selected(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            this.finChangeID.Text = this.viewModel.SelectedNode.SerialNumber;
            this.finChangeIP.Text = this.viewModel.SelectedNode.Address.ToString();
            this.finChangeName.Text = this.viewModel.SelectedNode.HostName;
            this.wizard.FinishButtonText = WizardResources.linkWebManager;
        }

        /// <summary>
        /// Event handler for final page unselected.
        /// </summary>
        /// <param name="sender">This represent the final.</param>
        /// <param name="e">This represent the final page event arguments.</param>
        private void final_Unselected(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            this.wizard.NextButtonText = WizardResources.labelNext;
        }

        /// <summary>
        /// Event handler for finish button in finalAssigned page.
        /// </summary>
        /// <param name="sender">This represent the finish button in finalAssigned page.</param>
        /// <param name="e">This represent the finish button event int finalAssigned page event arguments.</param>
        private void finalAssigned_Finish(object sender, RoutedEventArgs e)
        {
            this.viewModel.LoadWebManager();
        }

        /// <summary>
        /// Event handler for finish button in finalUnassigned page.
        /// </summary>
        /// <param name="sender">This represent the finish button in finalUnssigned page.</param>
        /// <param name="e">This represent the finish button event in finalUnassigned page event arguments.</param>
        private void finalUnassigned_Finish(object sender, RoutedEventArgs e)
        {
            // Once a controller has been unassigned, Finish starts an assign instead of closing.
            ActiproSoftware.Windows.Controls.Wizard.WizardCommands.GoToPage.Execute("assignController", this.wizard);
        }

        /// <summary>
        /// Event handler for slider range from off to on.
        /// </summary>
        /// <param name="sender">This object represent the blink slider instance.</param>
        /// <param name="e">This object represent the blink slider event arguments.</param>
        private void SliderTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            Slider blinkSlider = sender as Slider;
            // ValueChanged is hooked up when the slider loads instead of in XAML, so it is
            // attached to each slider created from the item template. Loaded runs again each time
            // the page is shown, so the handler is first taken off to stay attached once.
            blinkSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(this.Slider_ValueChanged);
            blinkSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.Slider_ValueChanged);
        }

        /// <summary>
        /// Event handler for node blink off when navigate to next or back page.
        /// </summary>
        /// <param name="sender">This object rpresent the unselecting page in wizard.</param>
        /// <param name="e">This object represent the unselecting page in wizard event arguments.</param>
        private void clearBlinking(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // Any controller still blinking is turned off when the technician leaves a selection
            // page.
            this.viewModel.ClearBlinkingNodes();
        }

        /// <summary>
        /// Event handler to block the changeName textbox field when IP/Subnet/Gateway/DNS and other fields changed.
        /// </summary>
        /// <param name="sender">This object represent the changeName textbox instance that being changed.</param>
        /// <param name="e">This object represent the TextChange argument.</param>
        private void SetName_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetSubnet.IsEnabled = true;
            this.SetIP.IsEnabled = true;
            this.SetDNS.IsEnabled = true;
            this.SetGateway.IsEnabled = true;

            var setTextBox = sender as TextBox;

            // The name is compared with the name shown on the change page; once it differs, the
            // network fields are locked so the name and the network settings are not both edited
            // in one pass.
            if (setTextBox.Text != this.ChangeName.Text)
            {
                this.SetSubnet.IsEnabled = false;
                this.SetIP.IsEnabled = false;
                this.SetDNS.IsEnabled = false;
                this.SetGateway.IsEnabled = false;
            }
        }

        /// <summary>
        /// Event handler to block IP/Subnet/Gateway/DNS textbox field when changeName changed.
        /// </summary>
        /// <param name="sender">This object represent the changeName textbox instance that being changed.</param>
        /// <param name="e">This object represent the TextChange argument.</param>
        private void SetNetwork_TextChanged(object sender, TextChangedEventArgs e)
        {
            // SetName stays enabled only while all four network fields still match the values
            // shown on the change page; a difference in any one of them locks it.
            this.SetName.IsEnabled = true;

            if (this.SetSubnet.Text != this.ChangeToSubnet.Text)
            {
                this.SetName.IsEnabled = false;
            }

            if (this.SetIP.Text != this.ChangeIP.Text)
            {
                this.SetName.IsEnabled = false;
            }

            if (this.SetDNS.Text != this.ChangeToDNS.Text)
            {
                this.SetName.IsEnabled = false;
            }

            if (this.SetGateway.Text != this.ChangeToGateway.Text)
            {
                this.SetName.IsEnabled = false;
            }
        }
    }
}
