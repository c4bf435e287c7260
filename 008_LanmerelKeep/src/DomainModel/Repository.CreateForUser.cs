namespace Lanmerel.Keep.DomainModel
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Lanmerel.Keep.WebApi.Model;
	using MongoDB.Bson;
	using MongoDB.Driver;
	using MongoDB.Driver.Linq;

	public partial class Repository : IRepository
	{
		/// <summary>
		/// Instantiate a repository class for a given user
		/// </summary>
		/// <param name="key">User's unique identifier</param>
		public static async Task<Repository> Create(string key)
		{
			var id = key.AsObjectId();
			var filter = QueryFor<User>().Where(x => x.Id == id ).SingleOrDefaultAsync();

			User user = await filter;
			if(user == null)
				throw new KeepException(KeepExceptionMessages.UserDoesNotExist);

			var instancesFilter = await QueryFor<Instance>()
				.Where(x => user.ParentFolderIds.Contains(x.Id)).ToListAsync();

			if (instancesFilter.OrderByDescending(x => x.ParentFolderIds.Length).FirstOrDefault() == null)
				throw new KeepException(KeepExceptionMessages.UserDoesNotExist, "Unable to find recorded instance for this user");

			return await GetRepositoryForUserAsync(user);
		}

		/// <summary>
		/// Retrieves instance settings based on fully qualified domain name of requested instance
		/// </summary>
		public static async Task<InstanceSettings> GetInstanceSettingsByFqdnAsync(string fqdn)
		{
			try
			{
				var instance = await QueryFor<Instance>()
					.Where(x => x.FullyQualifiedDomainName.ToLower() == fqdn.ToLower())
					.SingleOrDefaultAsync();

				if (instance == null)
					throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist);

				return await QueryFor<InstanceSettings>()
					.Where(x => x.InFolderId == instance.Id)
					.SingleOrDefaultAsync();
			}
			catch (System.InvalidOperationException ex)
			{
				throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist, $"Database consistancy error, possible duplicate instance by fqdn: {fqdn}", ex);
			}
		}

		/// <summary>
		/// Logs a user in returning a valid repository instance for further use
		/// </summary>
		/// <param name="user">The user credentials</param>
		/// <param name="newPassword">If the user is setting a new password, this must be populated</param>
		/// <param name="passwordPolicy">The password policy in effect for this instance</param>
		public static async Task<Repository> LoginAsync(User user, 
				PasswordPolicy passwordPolicy,
				string newPassword = null, 
				string password = null)
		{
			//Commits updates to the user to DB
			Func<User, Task> updateUser = async u =>
			{
				var replaceResponse = await KeepObjects.ReplaceOneAsync(x => x.Id == user.Id, user, new UpdateOptions() { IsUpsert = false });

				if (replaceResponse.ModifiedCount != 1)
					throw new KeepException(KeepExceptionMessages.UnableToUpdateObject);
			};

			try
			{
				var lastFailedOn = user.LastFailedOn ?? DateTime.MinValue;
				var lockoutDuration = passwordPolicy?.LockoutDuration ?? TimeSpan.MaxValue;

				if (user.IsDisabled)
				{
					throw new KeepException(KeepExceptionMessages.UserIsDisabled);
				}

				if(user.IsLockedOut)
				{
					if (DateTime.UtcNow.Subtract(lastFailedOn) < lockoutDuration)
					{
						throw new KeepException(KeepExceptionMessages.UserIsLockedOut,
							string.Format("User is locked out. {0} remaining.",
										lockoutDuration - DateTime.UtcNow.Subtract(lastFailedOn)));
					}
				}

				TimeSpan timeSinceLastChange = DateTime.UtcNow.Subtract(user.LastPasswordChange);
				var forcePasswordChangeInterval = passwordPolicy?.ForcePasswordChangeSpan ?? TimeSpan.MaxValue;
				bool doApplyNewPassword = (timeSinceLastChange > forcePasswordChangeInterval);

				if (doApplyNewPassword && string.IsNullOrEmpty(newPassword))
				{
					throw new KeepException(KeepExceptionMessages.PasswordExpired);
				}

				if (password != null)
				{
					string hashToTest = ComputePasswordHash(password, user.PasswordSalt);

					if (!string.IsNullOrEmpty(user.PasswordHash) && hashToTest != user.PasswordHash)
					{
						user.FailedLoginCount++;
						user.LastFailedOn = DateTime.UtcNow;

						if (user.FailedLoginCount >= passwordPolicy?.MaximumFailedAttempts)
						{
							user.IsLockedOut = true;
						}

						await updateUser(user);

						throw new KeepException(KeepExceptionMessages.IncorrectPassword, 
							string.Format("Incorrect password supplied for {0}.  Maximum failed attempts set at: {1}, FailedLoginCount: {2}",
								user.Username, 
								passwordPolicy?.MaximumFailedAttempts, 
								user.FailedLoginCount));
					}
					else
					{
						if ((user.MustChangePassword || string.IsNullOrEmpty(user.PasswordHash)) && string.IsNullOrEmpty(newPassword))
						{
							throw new KeepException(KeepExceptionMessages.NewPasswordRequired, "User must change password");
						}

						if (!string.IsNullOrEmpty(newPassword) && !user.MustChangePassword && !string.IsNullOrEmpty(user.PasswordHash) && !doApplyNewPassword)
						{
							throw new KeepException(KeepExceptionMessages.CannnotChangePasswordOnLogin, "User cannot change password during login");
						}

						if ((user.MustChangePassword || string.IsNullOrEmpty(user.PasswordHash)) || doApplyNewPassword)
						{
							//When a new password is set via SetPassword, MustChangePassword is assumed true, 
							//and is set to false within SetPassword, so pass in that flag as well
							SetPassword(user, newPassword, passwordPolicy, true);
							await updateUser(user);
						}
					}
				}

				//Guard: Clear failed login state, and refresh the last login time at most every 5 minutes
				if (user.IsLockedOut || user.FailedLoginCount != 0 || DateTime.UtcNow.Subtract(user.LastLoginOn).TotalMinutes >= 5)
				{
					user.IsLockedOut = false;
					user.LastLoginOn = DateTime.UtcNow;
					user.FailedLoginCount = 0;
					user.LastFailedOn = null;

					await updateUser(user);
				}

				Repository repo = new Repository(user);

				ObjectId inInstance = user.ObjectLinks.Single(o => o.Relation == "InInstance").LinkedObjectId;
				repo.CurrentInstance = await KeepObjects.OfType<Instance>()
					.Find(x => x.Id == inInstance)
					.SingleAsync();

				return repo;
			}
			catch (InvalidOperationException ex)
			{
				throw new KeepException(KeepExceptionMessages.UserDoesNotExist, "Unable to log in user.  Database consistency error", ex);
			}
		}
	}
}
