/*
 * Runs the modal dialog that confirms and then carries out the deletion of an instance on the
 * server. ShowDialog builds the proxy view model, stores the folder and instance, and blocks on
 * the modal view. For non-SSO installs, Ok first re-checks the user's password and the typed login
 * name. It then shows a separate agreement dialog, and only if that is accepted does it read the
 * instance status, flag the instance as being deleted, post the obliterate request and broadcast a
 * refresh message. Validation errors appear through INotifyDataErrorInfo only after IsSubmitting
 * has been set.
 */
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
	public class DeleteInstanceViewModel : ViewModel, INotifyDataErrorInfo
	{
		/// <summary>
		/// Only supplies the folder key for the refresh message sent after deletion.
		/// </summary>
		private FolderInfo Folder;
		/// <summary>
		/// Target of the deletion: its Href builds both request paths, and its fully qualified
		/// domain name is the value LoginName must match.
		/// </summary>
		private InstanceInfo Instance;

		public virtual String LoginName { get; set; }
		public virtual string Password { get; set; }
		public virtual Boolean IsPasswordValid { get; set; }
		/// <summary>
		/// Read from GlobalContext when the view model is created, and it decides which branch of
		/// Ok runs.
		/// </summary>
		public virtual Boolean IsSSO { get; set; } = GlobalContext.IsSSO;
		public DeleteInstanceView DeleteInstanceView { get; set; }

		/// <summary>
		/// Returns only after the modal view has closed, so the task is already complete and the
		/// Task wrapper does no asynchronous work.
		/// </summary>
		public static Task<DeleteInstanceViewModel> ShowDialog(FolderInfo folder, InstanceInfo instance)
		{
			// ViewModelSource creates the DevExpress proxy subtype that raises change
			// notifications for the virtual properties.
			var vm = ViewModelSource.Create(() => new DeleteInstanceViewModel());
			vm.Folder = folder;
			vm.Instance = instance;
			vm.DeleteInstanceView = new DeleteInstanceView() { Owner = GlobalContext.MainView };
			vm.DeleteInstanceView.DataContext = vm;
			vm.DeleteInstanceView.ShowDialog();
			return Task.FromResult(vm);
		}

		public async Task Ok()
		{
			try
			{
				if (!IsSSO) //the following is NOT needed if we are an SSO install
				{
					// Attempt to log in
					var loginResult = await GlobalContext.Client.LoginAsync(
						GlobalContext.RootInstance.FullyQualifiedDomainName,
						GlobalContext.FullUsername,
						Password);

					// A request for a one-time password still means the password was accepted
					IsPasswordValid = (loginResult.Item1 || loginResult.Item2 == "one_time_password_required");

					// Set after IsPasswordValid so that the validation it switches on sees this
					// attempt's login result; HasErrors then checks both the typed login name and
					// the password.
					IsSubmitting = true;
					if (!HasErrors)
					{
						// Show delete agreement
						DeleteAgreementViewModel deleteAgreementViewModel = DeleteAgreementViewModel.ShowDialog(Instance);

						// Declining the agreement leaves this dialog open and sends nothing to the
						// server.
						if (deleteAgreementViewModel.IsAccepted)
						{
							// The status response is read dynamically, and its ObjectCount and
							// EventCount are passed as query parameters to the obliterate call
							// below.
							var response = await (GlobalContext.Client.BaseAddress
								.AppendPathSegment(Instance.Href)
								.AppendPathSegment("instanceStatus")
								.WithClient(GlobalContext.Client.FlurlClient)
								.GetJsonAsync(default(CancellationToken), HttpCompletionOption.ResponseContentRead));
							
							// The instance is marked as being deleted in its metadata before the
							// obliterate request is sent.
							await GlobalContext.Client.SetMetadataAsync(Instance, "KeepApiInstance", new { IsBeingDeleted = true });

							// Attempt to destroy instance
							await GlobalContext.Client.BaseAddress
								.AppendPathSegment(Instance.Href)
								.AppendPathSegment("obliterate")
								.SetQueryParam("objectCount", (long)response.ObjectCount, NullValueHandling.Ignore)
								.SetQueryParam("eventCount", (long)response.EventCount, NullValueHandling.Ignore)
								.WithClient(GlobalContext.Client.FlurlClient)
								.PostJsonAsync(new { });

							// Send refresh notification
							Messenger.Default.Send(new RefreshRequired
							{
								FolderKey = Folder.Key,
								ForType = typeof(InstanceInfo),
								ItemKey = Instance.Key,
								CommonName = Instance.CommonName
							});

							// Close this window
							DeleteInstanceView.Close();
						}
					}
				}
				else
				{
					// SSO install -- do things differently
					// Set as valid, since we skip loginResult and go right to submitting
					IsPasswordValid = true;
					// No HasErrors check follows in this branch, so LoginName and Password are not
					// validated for SSO installs.
					IsSubmitting = true;
					// Show delete agreement
					DeleteAgreementViewModel deleteAgreementViewModel = DeleteAgreementViewModel.ShowDialog(Instance);

					if (deleteAgreementViewModel.IsAccepted)
					{
						var response = await (GlobalContext.Client.BaseAddress
							.AppendPathSegment(Instance.Href)
							.AppendPathSegment("instanceStatus")
							.WithClient(GlobalContext.Client.FlurlClient)
							.GetJsonAsync(default(CancellationToken), HttpCompletionOption.ResponseContentRead));

						await GlobalContext.Client.SetMetadataAsync(Instance, "KeepApiInstance", new { IsBeingDeleted = true });

						// Attempt to destroy instance
						await GlobalContext.Client.BaseAddress
							.AppendPathSegment(Instance.Href)
							.AppendPathSegment("obliterate")
							.SetQueryParam("objectCount", (long)response.ObjectCount, NullValueHandling.Ignore)
							.SetQueryParam("eventCount", (long)response.EventCount, NullValueHandling.Ignore)
							.WithClient(GlobalContext.Client.FlurlClient)
							.PostJsonAsync(new { });

						// Send refresh notification
						Messenger.Default.Send(new RefreshRequired
						{
							FolderKey = Folder.Key,
							ForType = typeof(InstanceInfo),
							ItemKey = Instance.Key,
							CommonName = Instance.CommonName
						});

						// Close this window
						DeleteInstanceView.Close();
					}

				}
			}
			catch (Exception e)
			{
				// Any failure from login through obliterate lands here: the message from
				// HandleException is shown and the dialog stays open, with no rollback of steps
				// already sent.
				DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, "DeleteInstanceViewModel", "Ok"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		public void Cancel()
		{
			// Closes the view; nothing is sent to the server from here.
			DeleteInstanceView.Close();
		}

		#region Validation
		[Display(AutoGenerateField = false)]
		public Boolean IsSubmitting
		{
			get { return _isSubmitting; }
			set
			{
				_isSubmitting = value;
				this.RaisePropertyChanged(() => IsSubmitting);
				// Re-raising LoginName and Password lets their bindings refresh once validation
				// becomes active.
				this.RaisePropertyChanged(() => LoginName);
				this.RaisePropertyChanged(() => Password);
			}
		}
		private Boolean _isSubmitting = false;

		public System.Collections.IEnumerable GetErrors(string propertyName)
		{
			// A null name checks every field, as HasErrors does, and only the first error found is
			// returned. Example: with IsSubmitting true and both fields empty, only the login-name
			// message comes back.
			if (propertyName == null || propertyName == "LoginName")
			{
				// A non-empty LoginName must equal the instance's fully qualified domain name
				// exactly, with case included.
				if (IsSubmitting && String.IsNullOrEmpty(LoginName))
					return new List<string>() { Resources.Please_enter_a_login_name };
				else if (IsSubmitting && LoginName != Instance.FullyQualifiedDomainName)
					return new List<string>() { Resources.Login_name_is_incorrect };
			}
			if (propertyName == null || propertyName == "Password")
			{
				if (IsSubmitting && String.IsNullOrEmpty(Password))
					return new List<string>() { Resources.Please_enter_a_password };
				else if (IsSubmitting && !IsPasswordValid)
					return new List<string>() { Resources.Password_is_incorrect };
			}
			return null;
		}

		[Display(AutoGenerateField = false)]
		public bool HasErrors { get { return GetErrors(null) != null; } }
		public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

		void RaiseErrorsChanged(string propertyName)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
		}
		#endregion
	}
}
