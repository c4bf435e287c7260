/*
 * Brings the platform's static setup for the driver service up to date by running numbered upgrade
 * steps in a fixed order. Run makes sure the service app exists, reads a build number stored as
 * metadata on that app, and then awaits each step from that number onward. Most steps register new
 * event types through MessagePump.WebClient and attach monikers to each type they add. A few steps
 * only attach more monikers to a type added earlier, and each step ends by writing its own number
 * back as the build. The steps share the static App, while step 3 creates a second commands app
 * that later steps fetch again by API key; a failure stops the chain, is logged, and leaves the
 * stored build at the last step that finished.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Dorvevia.SetupStaticData
{
    /// <summary>
    /// Holds no instance state. The only shared value in the class is App, and the build number is
    /// kept on the platform rather than here, so a restarted process resumes from whatever the
    /// platform reports.
    /// </summary>
    public static class SetupStaticData
    {
        /// <summary>
        /// The service app that the event types and the build metadata belong to. Run fills it only
        /// when it is null, so a caller may set it beforehand to reuse an app. Every step method
        /// reads it, so calling a step before App has been set passes null to the web client.
        /// </summary>
        public static AppInfo App { get; set; }

        /// <summary>
        /// Entry point for the upgrade. It awaits each pending step in turn instead of running them
        /// together, because later steps use objects that earlier ones create: the commands app
        /// from step 3 and the command-329 type from step 4. A failing step does not make Run
        /// throw; the exception is logged and Run returns normally, so only the log and the stored
        /// build show whether the upgrade finished.
        /// </summary>
        public static async Task Run()
        {
            // Position i holds the step that writes build i + 1, so the stored build is also the
            // index of the next step to run. A new step must be appended at the end and must write
            // the next number. Inserting one in the middle would shift the indexes, and
            // installations already past that point would skip or repeat steps.
            Func<Task>[] versions = {Version1, Version2, Version3, Version4, Version5, Version6, Version7, Version8, Version9, Version10,
                                    Version11, Version12, Version13, Version14, Version15, Version16, Version17, Version18, Version19, Version20,
                                    Version21, Version22, Version23, Version24, Version25, Version26};
            
            // A new app is created only when App is still null. This block sits outside the try,
            // so an exception from creating the app or from the first metadata write leaves Run
            // instead of being logged. If AddAppAsync succeeds but the metadata write fails, App
            // stays set, and this block is skipped on the next call in the same process.
            if (App == null)
            {
                // Keeps the object that the call returns rather than the one built here. That
                // returned object is the owner for every later service-event add and for every
                // build write.
                App = await MessagePump.WebClient.AddAppAsync(MessagePump.Root, new AppInfo() { ApiKey = "DorveviaService", CommonName = "Dorvevia Driver Service" });
                // Seeds the build metadata with a freshly constructed AppBuild so that the read
                // below finds a value under the key. Whatever Build value that default carries,
                // the clamp below turns a negative one into 0, and 0 starts the loop at Version1.
                await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild());
            }
            // Only the read, the log line and the step loop are covered, so a failure in any step
            // is caught here and ends the run early.
            try
            {
                // Reads the build back from the platform on every run, including right after
                // seeding, so the platform value and not local state decides where to resume. The
                // key string must match the one each step writes at its end.
                var currentBuild = await MessagePump.WebClient.GetMetadataAnonymousTypeAsync(App, "DorveviaServiceBuild", new AppBuild());
                Serilog.Log.Information(string.Format("Dorvevia Driver Service Build is {0}", currentBuild.Build));
                // Negative stored values are treated as 0. For example, Build -2 becomes 0 and all
                // 26 steps run. Build 5 starts at versions[5], which is Version6. Build 26 or
                // anything larger means the loop body never runs and nothing changes.
                currentBuild.Build = currentBuild.Build < 0 ? 0 : currentBuild.Build;

                // The bound comes from the array length, so appending a step to the array is
                // enough for it to run on installations that sit at the previous build.
                for (int i = currentBuild.Build; i < versions.Length; i++)
                {
                    // Each step is awaited before the next one starts. A step writes its number
                    // only as its last action, so if it throws partway, the stored build still
                    // names the previous step. The next Run then repeats the failing step from its
                    // start, including the calls inside it that had already succeeded, such as
                    // adding a type a second time.
                    await versions[i]();
                }
            }
            catch (Exception e)
            {
                // Formatting the exception into {0} uses its ToString, which includes the type,
                // message and stack trace. Nothing is rethrown, and the steps after the failing
                // one do not run in this call.
                Serilog.Log.Error(string.Format("Error in Setup Static Data {0}", e));
            }
        }

        /// <summary>
        /// Builds the base set of service events in App: access results, door and access-point
        /// states, controller connection, downstream device status and schedule status. Each block
        /// follows the same order: describe the type, list its monikers, add the type, then attach
        /// each moniker to the object that the add returned. This is the only step that logs a
        /// starting message as well as a finishing one.
        /// </summary>
        static async Task Version1()
        {
            Serilog.Log.Information("Updating Dorvevia Service Static Data to Version: 1");
            // Priority values across this class range from 20 to 255. Access granted sits at 50,
            // which is below the 100 used for denied and for waiting.
            var eventTypeGrant = new EventTypeInfo()
            {
                CommonName = "Access Granted",
                MessageTemplateLong = "Access Granted - {Reason} at {Reader}",
                MessageTemplateShort = "Access Granted",
                Priority = 50
            };

            // A moniker is a namespace and nickname pair. Every moniker in this step uses the
            // events namespace, and later steps that look a type up by moniker pass both parts, so
            // both strings must stay exactly as written.
            var monikerAccessGranted = new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:granted"
            };
            // AddEventTypeToAppAsync returns the created type. That returned object, not
            // eventTypeGrant, is what SetMonikerAsync receives, so the add must finish before any
            // moniker can be attached.
            var etG = await MessagePump.WebClient.AddEventTypeToAppAsync(App,eventTypeGrant);
            // A single moniker is set directly here. Most later blocks put their monikers in a
            // list and loop over it, which does the same thing for one item.
            await MessagePump.WebClient.SetMonikerAsync(etG, monikerAccessGranted);
            
            // Denied uses priority 100, twice the value for granted, and its long template carries
            // the same {Reason} and {Reader} names.
            var eventTypeDenied = new EventTypeInfo()
            {
                CommonName = "Access Denied",
                MessageTemplateLong = "Access Denied - {Reason} at {Reader}",
                MessageTemplateShort = "Access denied",
                Priority = 100
            };

            var monikerAccessDenied = new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:denied"
            };
            // This is the same add-then-attach pair as for granted. Each returned-type variable is
            // used only by the moniker calls right after it.
            var etD = await MessagePump.WebClient.AddEventTypeToAppAsync(App,eventTypeDenied);
            await MessagePump.WebClient.SetMonikerAsync(etD, monikerAccessDenied);



            // The long template here is only the reason and the reader, with no fixed text, while
            // the short template holds the whole name.
            var eventTypeWaitingHost = new EventTypeInfo()
            {
                CommonName = "Waiting For Host Confirmation",
                MessageTemplateLong = "{Reason} at {Reader}",
                MessageTemplateShort = "Waiting For Host Confirmation",
                Priority = 100
            };

            var monikerWaitingHost = new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:waiting"
            };
            // This type goes to App like every other type in this step, because the commands app
            // does not exist until Version3 runs.
            var etW = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeWaitingHost);
            await MessagePump.WebClient.SetMonikerAsync(etW, monikerWaitingHost);

            // Tailgating gets priority 150. In this step only the two forced-open types further
            // down use a higher value, 200.
            var eventTypeTailGating = new EventTypeInfo()
            {
                CommonName = "Tailgating Detected",
                MessageTemplateLong = "Tailgating Detected on {Reader}",
                MessageTemplateShort = "Tailgating Detected",
                Priority = 150
            };

            // The nickname begins with camera: rather than dorvevia:, although the namespace is
            // the same as for the rest of the step.
            var monikerTailgating = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "camera:tailgate"
                }
            };
            var etTD = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeTailGating);
            // Looping over a one-item list attaches that single moniker. Adding items to such a
            // list is how a type gets more than one moniker in this class.
            foreach (var m in monikerTailgating)
            {
                await MessagePump.WebClient.SetMonikerAsync(etTD, m);
            }


            // Controller connection and disconnection are two separate types at priority 20, and
            // their templates name a {Controller} rather than a {Reader}.
            var eventTypeControllerConnected = new EventTypeInfo()
            {
                CommonName = "Communication Controller Connected",
                MessageTemplateLong = "Controller {Controller} Came Online",
                MessageTemplateShort = "Communication Controller Connected",
                Priority = 20
            };

            // These nicknames use a status: prefix instead of the dorvevia: prefix used by most of
            // this step.
            var monikersControllerConnected = new List<MonikerItem>();
            monikersControllerConnected.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "status:ControllerConnected"
            });
            var etCC = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeControllerConnected);
            foreach (var m in monikersControllerConnected)
            {
                await MessagePump.WebClient.SetMonikerAsync(etCC, m);
            }

            // The disconnected type mirrors the connected one above in priority and template
            // shape, and only its text and its nickname differ.
            var eventTypeControllerDisconnected = new EventTypeInfo()
            {
                CommonName = "Communication Controller Disconnected",
                MessageTemplateLong = "Controller {Controller} Disconnected",
                MessageTemplateShort = "Communication Controller Disconnected",
                Priority = 20
            };

            var monikersControllerDisconnected = new List<MonikerItem>();
            monikersControllerDisconnected.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "status:ControllerDisconnected"
            });
            var etCD = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeControllerDisconnected);
            foreach (var m in monikersControllerDisconnected)
            {
                await MessagePump.WebClient.SetMonikerAsync(etCD, m);
            }



            // From here down to the Secure type, each door or access-point state is its own event
            // type with one moniker. The nicknames share the form dorvevia status:16-7-N, with a
            // space after dorvevia, and only the last number differs between them.
            var accessControllerAccessGrantedExitCycleInProgress = new EventTypeInfo()
            {
                CommonName = "Access (exit) cycle in progress",
                MessageTemplateLong = "Access (exit) cycle in progress on {Reader}",
                MessageTemplateShort = "Access (exit) cycle in progress",
                Priority = 20
            };

            var monikersControllerAccessGrantedExitCycleInProgress = new List<MonikerItem>();
            // The whole nickname string, including the space, is the value that gets stored. Code
            // that later resolves this type by moniker has to use it exactly as written.
            monikersControllerAccessGrantedExitCycleInProgress.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-2"
            });
            var etAGEC = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedExitCycleInProgress);
            foreach (var m in monikersControllerAccessGrantedExitCycleInProgress)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGEC, m);
            }

            // Unlocked uses the same priority and the same template shape as the exit-cycle type
            // above: fixed text followed by on {Reader}.
            var accessControllerAccessPointIsUnlocked = new EventTypeInfo()
            {
                CommonName = "Access point is unlocked",
                MessageTemplateLong = "Access point is unlocked on {Reader}",
                MessageTemplateShort = "Access point is unlocked",
                Priority = 20
            };

            var monikersControllerAccessPointIsUnlocked = new List<MonikerItem>();
            monikersControllerAccessPointIsUnlocked.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-1"
            });
            var etAPU = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessPointIsUnlocked);
            foreach (var m in monikersControllerAccessPointIsUnlocked)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAPU, m);
            }


            // Forced and held open, together with forced open just below, are the only
            // priority-200 types in this step; held open on its own sits at 100.
            var accessControllerAccessGrantedDoorForcedAndHeldOpen = new EventTypeInfo()
            {
                CommonName = "Door Forced and Held Open",
                MessageTemplateLong = "Door Forced and Held Open on {Reader}",
                MessageTemplateShort = "Door Forced and Held Open",
                Priority = 200
            };

            var monikersControllerAccessGrantedDoorForcedAndHeldOpen = new List<MonikerItem>();
            monikersControllerAccessGrantedDoorForcedAndHeldOpen.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-20"
            });

            var etAGDFAH = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedDoorForcedAndHeldOpen);
            foreach (var m in monikersControllerAccessGrantedDoorForcedAndHeldOpen)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGDFAH, m);
            }

            // Its nickname number differs from the one on the forced-and-held type above, so the
            // two states stay separate types even though their names overlap.
            var accessControllerAccessGrantedDoorForcedOpen = new EventTypeInfo()
            {
                CommonName = "Door Forced Open",
                MessageTemplateLong = "Door Forced Open on {Reader}",
                MessageTemplateShort = "Door Forced Open",
                Priority = 200
            };

            var monikersControllerAccessGrantedDoorForcedOpen = new List<MonikerItem>();
            monikersControllerAccessGrantedDoorForcedOpen.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-4"
            });
            var etGDFO = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedDoorForcedOpen);
            foreach (var m in monikersControllerAccessGrantedDoorForcedOpen)
            {
                await MessagePump.WebClient.SetMonikerAsync(etGDFO, m);
            }


            // Held open on its own is priority 100, between the 20 used for masks and modes and
            // the 200 used for the forced types.
            var accessControllerAccessGrantedDoorHeldOpen = new EventTypeInfo()
            {
                CommonName = "Door Held Open",
                MessageTemplateLong = "Door Held Open on {Reader}",
                MessageTemplateShort = "Door Held Open",
                Priority = 100
            };

            var monikersControllerAccessGrantedDoorHeldOpen = new List<MonikerItem>();
            monikersControllerAccessGrantedDoorHeldOpen.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-16"
            });
            
            var etGDHO = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedDoorHeldOpen);
            foreach (var m in monikersControllerAccessGrantedDoorHeldOpen)
            {
                await MessagePump.WebClient.SetMonikerAsync(etGDHO, m);
            }


            // The extended-held-open, mask and pre-alarm types that follow all use priority 20 and
            // the same fixed-text-then-reader template.
            var accessControllerAccessGrantedExtendedHeldOpenMode = new EventTypeInfo()
            {
                CommonName = "Extended held open mode",
                MessageTemplateLong = "Extended held open mode on {Reader}",
                MessageTemplateShort = "Extended held open mode",
                Priority = 20
            };

            var monikersControllerAccessGrantedExtendedHeldOpenMode = new List<MonikerItem>();
            monikersControllerAccessGrantedExtendedHeldOpenMode.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-128"
            });
            var etAGEHOM = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedExtendedHeldOpenMode);
            foreach (var m in monikersControllerAccessGrantedExtendedHeldOpenMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGEHOM, m);
            }

            // Forced open mask and held open mask (next) are distinct types. Only their
            // CommonName, their templates and the last number of the nickname differ.
            var accessControllerAccessGrantedForcedOpenMask = new EventTypeInfo()
            {
                CommonName = "Forced open mask",
                MessageTemplateLong = "Forced open mask on {Reader}",
                MessageTemplateShort = "Forced open mask",
                Priority = 20
            };

            var monikersControllerAccessGrantedForcedOpenMask = new List<MonikerItem>();
            monikersControllerAccessGrantedForcedOpenMask.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-8"
            });
            var etAGFOM = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedForcedOpenMask);
            foreach (var m in monikersControllerAccessGrantedForcedOpenMask)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGFOM, m);
            }

            var accessControllerAccessGrantedHeldOpenMask = new EventTypeInfo()
            {
                CommonName = "Held open mask",
                MessageTemplateLong = "Held open mask on {Reader}",
                MessageTemplateShort = "Held open mask",
                Priority = 20
            };

            var monikersControllerAccessGrantedHeldOpenMask = new List<MonikerItem>();
            monikersControllerAccessGrantedHeldOpenMask.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-32"
            });
            var etAGHOM = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedHeldOpenMask);
            foreach (var m in monikersControllerAccessGrantedHeldOpenMask)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGHOM, m);
            }

            // The blank line inside this initializer does not change the object, which sets the
            // same four properties as its neighbours.
            var accessControllerAccessGrantedHeldOpenPreAlarm = new EventTypeInfo()
            {
                CommonName = "Held open pre-alarm",
                MessageTemplateLong = "Held open pre-alarm on {Reader}",
                MessageTemplateShort = "Held open pre-alarm",
                Priority = 20

            };

            var monikersControllerAccessGrantedHeldOpenPreAlarm = new List<MonikerItem>();
            monikersControllerAccessGrantedHeldOpenPreAlarm.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-64"
            });
            var etAGHOPA = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedHeldOpenPreAlarm);
            foreach (var m in monikersControllerAccessGrantedHeldOpenPreAlarm)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGHOPA, m);
            }
            
            // Secure is the type in this group whose nickname ends in 0.
            var accessControllerAccessGrantedSecure = new EventTypeInfo()
            {
                CommonName = "Secure",
                MessageTemplateLong = "Secure on {Reader}",
                MessageTemplateShort = "Secure",
                Priority = 20
            };

            var monikersControllerAccessGrantedSecure = new List<MonikerItem>();
            monikersControllerAccessGrantedSecure.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia status:16-7-0"
            });
            var etAGS = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedSecure);
            foreach (var m in monikersControllerAccessGrantedSecure)
            {
                await MessagePump.WebClient.SetMonikerAsync(etAGS, m);
            }
            
            // The three secure-after types use a different nickname form, dorvevia:secure-N, with
            // no space and no 16-7 part. Each N matches the last number on the forced-and-held,
            // forced and held types above: 20, 4 and 16.
            var accessControllerAccessGrantedSecureAfterDoorWasForcedAndHeldOpen = new EventTypeInfo()
            {
                CommonName = "Secure After door was Forced and Held Open",
                MessageTemplateLong = "Secure After door was Forced and Held Open on {Reader}",
                MessageTemplateShort = "Secure After door was Forced and Held Open",
                Priority = 20
            };

            var monikersControllerAccessSecureAfterDoorWasForcedAndHeldOpen = new List<MonikerItem>();
            monikersControllerAccessSecureAfterDoorWasForcedAndHeldOpen.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:secure-20"
            });
            var etS20 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedSecureAfterDoorWasForcedAndHeldOpen);
            foreach (var m in monikersControllerAccessSecureAfterDoorWasForcedAndHeldOpen)
            {
                await MessagePump.WebClient.SetMonikerAsync(etS20, m);
            }

            // This type follows the same pattern as the one above, with nickname secure-4.
            var accessControllerAccessGrantedSecureAfterDoorWasForcedOpen = new EventTypeInfo()
            {
                CommonName = "Secure After Door was Forced Open",
                MessageTemplateLong = "Secure After Door was Forced Open on {Reader}",
                MessageTemplateShort = "Secure After Door was Forced Open",
                Priority = 20
            };

            var monikersControllerAccessSecureAfterDoorWasForcedOpen = new List<MonikerItem>();
            monikersControllerAccessSecureAfterDoorWasForcedOpen.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:secure-4"
            });
            var etS4 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedSecureAfterDoorWasForcedOpen);
            foreach (var m in monikersControllerAccessSecureAfterDoorWasForcedOpen)
            {
                await MessagePump.WebClient.SetMonikerAsync(etS4, m);
            }

            // This is the last of the three secure-after types, with nickname secure-16, and it is
            // also the last door-state type in this step.
            var accessControllerAccessGrantedSecureAfterDoorWasHeldOpen = new EventTypeInfo()
            {
                CommonName = "Secure After Door was Held Open",
                MessageTemplateLong = "Secure After Door was Held Open on {Reader}",
                MessageTemplateShort = "Secure After Door was Held Open",
                Priority = 20
            };

            var monikersControllerAccessGrantedSecureAfterDoorWasHeldOpen = new List<MonikerItem>();
            monikersControllerAccessGrantedSecureAfterDoorWasHeldOpen.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:secure-16"
            });
            var etS16 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, accessControllerAccessGrantedSecureAfterDoorWasHeldOpen);
            foreach (var m in monikersControllerAccessGrantedSecureAfterDoorWasHeldOpen)
            {
                await MessagePump.WebClient.SetMonikerAsync(etS16, m);
            }

            //Downstream
            var eventTypeDowStreamOfflineA = new EventTypeInfo()
            {
                CommonName = "Downstream is Offline",
                MessageTemplateLong = "Downstream {Downstream} is {Status}",
                MessageTemplateShort = "Downstream is Offline",
                Priority = 20
            };

            // Downstream offline is the first type in this class with more than one moniker. Three
            // nicknames are attached to one type, so a lookup by any of them reaches Downstream is
            // Offline.
            var monikersDowStreamOfflineA = new List<MonikerItem>();
            monikersDowStreamOfflineA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:4-2-1"
            });
            // Monikers are attached in list order, here 4-2-1, then 4-2-3, then 4-2-2. The order
            // has no other effect that this code shows.
            monikersDowStreamOfflineA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:4-2-3"
            });
            monikersDowStreamOfflineA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:4-2-2"
            });
            // One add creates the type, and the loop then calls SetMonikerAsync three times
            // against it, one call per list item.
            var etOffline = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeDowStreamOfflineA);
            foreach (var m in monikersDowStreamOfflineA)
            {
                await MessagePump.WebClient.SetMonikerAsync(etOffline, m);
            }


            // Online shares its long template with the offline type. Only CommonName, the short
            // template and its single nickname, 4-2-5, set the two apart.
            var eventTypeDowStreamOnline = new EventTypeInfo()
            {
                CommonName = "Downstream is Online",
                MessageTemplateLong = "Downstream {Downstream} is {Status}",
                MessageTemplateShort = "Downstream is Online",
                Priority = 20
            };

            var monikersDowStreamOnline = new List<MonikerItem>();
            monikersDowStreamOnline.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:4-2-5"
            });

            var etOnline = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeDowStreamOnline);
            foreach (var m in monikersDowStreamOnline)
            {
                await MessagePump.WebClient.SetMonikerAsync(etOnline, m);
            }

            // Power status takes five nicknames, 6-7-1 through 6-7-5, listed with 4 first, and one
            // type covers all of them.
            var eventTypePowerA = new EventTypeInfo()
            {
                CommonName = "Downstream Power Status",
                MessageTemplateLong = "Downstream {Downstream} Power - {Status}",
                MessageTemplateShort = "Downstream Power Status",
                Priority = 20
            };

            var monikersPowerA = new List<MonikerItem>();
            monikersPowerA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:6-7-4"
            });
            monikersPowerA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:6-7-1"
            });
            monikersPowerA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:6-7-2"
            });
            monikersPowerA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:6-7-3"
            });
            monikersPowerA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:6-7-5"
            });
            var etPA = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypePowerA);
            foreach (var m in monikersPowerA)
            {
                await MessagePump.WebClient.SetMonikerAsync(etPA, m);
            }

            // Firmware-update-finished joins the downstream group with nickname 4-2-6, next to the
            // offline and online numbers.
            var eventTypeDownStreamFirmwareUpdateFinished = new EventTypeInfo()
            {
                CommonName = "Downstream Firmware Update Finsihed",
                MessageTemplateLong = "Downstream {Downstream} Firmware Update Finished",
                MessageTemplateShort = "Downstream Firmware Update Finsihed",
                Priority = 20
            };

            var monikersDownstreamFirmwareUpdateFinished = new List<MonikerItem>();
            monikersDownstreamFirmwareUpdateFinished.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:4-2-6"
            });

            var etDSFF = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeDownStreamFirmwareUpdateFinished);
            foreach (var m in monikersDownstreamFirmwareUpdateFinished)
            {
                await MessagePump.WebClient.SetMonikerAsync(etDSFF, m);
            }

            // Tamper status mirrors the power type: five nicknames of the form 5-7-N, added in the
            // order 4, 1, 2, 3, 5, all attached to one type.
            var eventTypeTamperA = new EventTypeInfo()
            {
                CommonName = "Downstream Tamper Status",
                MessageTemplateLong = "Downstream {Downstream} Tamper - {Status}",
                MessageTemplateShort = "Downstream Power Status",
                Priority = 20
            };

            var monikersTamperA = new List<MonikerItem>();
            monikersTamperA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:5-7-4"
            });
            monikersTamperA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:5-7-1"
            });
            monikersTamperA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:5-7-2"
            });
            monikersTamperA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:5-7-3"
            });
            monikersTamperA.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:5-7-5"
            });
            var etTP = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeTamperA);
            foreach (var m in monikersTamperA)
            {
                await MessagePump.WebClient.SetMonikerAsync(etTP, m);
            }

            // Schedule status is the last type in this step and takes two nicknames, 15-12-1 and
            // 15-12-2.
            var scheduleStatus = new EventTypeInfo()
            {
                CommonName = "Schedule Status",
                MessageTemplateLong = "Schedule {Schedule} became {Status}",
                MessageTemplateShort = "Schedule Status",
                Priority = 20
            };

            var monikerScheduleStatuses = new List<MonikerItem>();
            monikerScheduleStatuses.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:15-12-1"
            });
            monikerScheduleStatuses.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:15-12-2"
            });
            var etSS = await MessagePump.WebClient.AddEventTypeToAppAsync(App, scheduleStatus);
            foreach (var m in monikerScheduleStatuses)
            {
                await MessagePump.WebClient.SetMonikerAsync(etSS, m);
            }

            // Build 1 is written only after every type above exists. An interrupted run therefore
            // repeats all of Version1, because the loop in Run restarts at the stored number.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 1 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 1");
        }

        /// <summary>
        /// Adds two more service events to App, an exit-cycle event and a host-initiated request,
        /// each with one moniker. Unlike Version1, it logs only when it finishes.
        /// </summary>
        static async Task Version2()
        {
            // The CommonName is REX Event while both templates describe an exit cycle. The moniker
            // attached to it is dorvevia:rex.
            var eventTypeRex = new EventTypeInfo()
            {
                CommonName = "REX Event",
                MessageTemplateLong = "Exit cycle - {Reason}",
                MessageTemplateShort = "Exit cycle",
                Priority = 20
            };

            var monikers = new List<MonikerItem>();
            monikers.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:rex"
            });
            var etRex = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeRex);
            foreach (var m in monikers)
            {
                await MessagePump.WebClient.SetMonikerAsync(etRex, m);
            }

            // This event uses nickname dorvevia:pulse. The pulse command that Version3 adds is a
            // separate type in the other app, with its own nickname, dorvevia:command-pulse.
            var eventTypePulse = new EventTypeInfo()
            {
                CommonName = "Host Initiated Request",
                MessageTemplateLong = "Host Initiated Request - {Reason}",
                MessageTemplateShort = "Host Initiated Request",
                Priority = 20
            };

            var monikersPulse = new List<MonikerItem>();
            monikersPulse.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:pulse"
            });
            var etPulse = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypePulse);
            foreach (var m in monikersPulse)
            {
                await MessagePump.WebClient.SetMonikerAsync(etPulse, m);
            }

            // Build 2 is written only after both types and their monikers are in place.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 2 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 2");
        }
        /// <summary>
        /// Sets up the commands app and fills it with operator command types, then adds controller
        /// battery and tamper event types to App. Every later step that touches commands needs this
        /// one to have finished, and the order in Run guarantees that for installations starting
        /// below build 3.
        /// </summary>
        static async Task Version3()
        {
            // Creates the separate app that holds operator commands. Later upgrades look it up by
            // the "DorveviaCommands" API key, so that key must not change. Command types are added
            // to this app, while the event types in this upgrade and later ones go to App.
            var dorveviaCommandApp = new AppInfo() { ApiKey = "DorveviaCommands", CommonName = "Dorvevia Commands" };
            // The returned AppInfo replaces the local one and is the owner for the command adds
            // below. It is not stored anywhere beyond this method, which is why later steps fetch
            // the app again. If this step is repeated after failing partway, AddAppAsync is called
            // again with the same API key.
            dorveviaCommandApp = await MessagePump.WebClient.AddAppAsync(MessagePump.Root, dorveviaCommandApp);

            // Command types use the commands namespace rather than the events namespace. In this
            // step their templates are plain text with no placeholders.
            var eventTypeCommandPulse = new EventTypeInfo()
            {
                CommonName = "Pulse Reader",
                MessageTemplateLong = "Momentarily Unlock A Reader",
                MessageTemplateShort = "Pulse Reader",
                Priority = 20
            };

            var monikersCommandPulse = new List<MonikerItem>();
            monikersCommandPulse.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-pulse"
            });
            // The variables t46 onward only carry each returned type to its moniker loop; the
            // numbers in their names have no effect.
            var t46 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeCommandPulse);
            foreach (var m in monikersCommandPulse)
            {
                await MessagePump.WebClient.SetMonikerAsync(t46, m);
            }

            var eventTypeCommandUnlock = new EventTypeInfo()
            {
                CommonName = "Unlock Reader",
                MessageTemplateLong = "Unlock Reader",
                MessageTemplateShort = "Unlock Reader",
                Priority = 20
            };

            var monikersCommandUnlock = new List<MonikerItem>();
            monikersCommandUnlock.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-unlock"
            });
            var t47 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeCommandUnlock);
            foreach (var m in monikersCommandUnlock)
            {
                await MessagePump.WebClient.SetMonikerAsync(t47, m);
            }

            // Online Mode, Lock Down Reader and Reset Reader each follow the same pattern, with
            // one command nickname apiece.
            var eventTypeOnlineMode = new EventTypeInfo()
            {
                CommonName = "Online Mode",
                MessageTemplateLong = "Set Reader To Online Mode",
                MessageTemplateShort = "Online Mode",
                Priority = 20
            };

            var monikersOnlineMode = new List<MonikerItem>();
            monikersOnlineMode.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-onlineMode"
            });
            var t48 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeOnlineMode);
            foreach (var m in monikersOnlineMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(t48, m);
            }

            var eventTypeLockDownReader = new EventTypeInfo()
            {
                CommonName = "Lock Down Reader",
                MessageTemplateLong = "Lock Down Reader",
                MessageTemplateShort = "Lock Down Reader",
                Priority = 20
            };

            var monikersLockDownReader = new List<MonikerItem>();
            monikersLockDownReader.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-lockDown"
            });
            var t49 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeLockDownReader);
            foreach (var m in monikersLockDownReader)
            {
                await MessagePump.WebClient.SetMonikerAsync(t49, m);
            }

            var eventTypeResetReader = new EventTypeInfo()
            {
                CommonName = "Reset Reader",
                MessageTemplateLong = "Reset Reader",
                MessageTemplateShort = "Reset Reader",
                Priority = 20
            };

            var monikersResetReader = new List<MonikerItem>();
            monikersResetReader.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-reset"
            });
            var t50 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeResetReader);
            foreach (var m in monikersResetReader)
            {
                await MessagePump.WebClient.SetMonikerAsync(t50, m);
            }

            // The nickname and the CommonName use different words here. Moniker lookups go by the
            // nickname string, command-downloadDB.
            var eventTypePushDatabase = new EventTypeInfo()
            {
                CommonName = "Push Controller's Database",
                MessageTemplateLong = "Push Controller's Database",
                MessageTemplateShort = "Push Controller's Database",
                Priority = 20
            };

            var monikersPushDatabase = new List<MonikerItem>();
            monikersPushDatabase.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-downloadDB"
            });
            var t51 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypePushDatabase);
            foreach (var m in monikersPushDatabase)
            {
                await MessagePump.WebClient.SetMonikerAsync(t51, m);
            }

            var eventTypeGetHardwareStatus = new EventTypeInfo()
            {
                CommonName = "Get Hardware Status",
                MessageTemplateLong = "Get Hardware Status",
                MessageTemplateShort = "Get Hardware Status",
                Priority = 20
            };

            var monikersGetHardwareStatus = new List<MonikerItem>();
            monikersGetHardwareStatus.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-getStatus"
            });
            var t52 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeGetHardwareStatus);
            foreach (var m in monikersGetHardwareStatus)
            {
                await MessagePump.WebClient.SetMonikerAsync(t52, m);
            }

            // Clear and reload has its own nickname, command-clearAndReload, and the same
            // plain-text templates as the other commands in this step.
            var eventTypeClearAndReloadAllCards = new EventTypeInfo()
            {
                CommonName = "Clear And Reload All Cards",
                MessageTemplateLong = "Clear And Reload All Cards",
                MessageTemplateShort = "Clear And Reload All Cards",
                Priority = 20
            };

            var monikersClearAndReloadAllCards = new List<MonikerItem>();
            monikersClearAndReloadAllCards.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-clearAndReload"
            });
            var t54 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeClearAndReloadAllCards);
            foreach (var m in monikersClearAndReloadAllCards)
            {
                await MessagePump.WebClient.SetMonikerAsync(t54, m);
            }

            // This command type, Simulate Card Read, lives in the commands app. Version4 adds a
            // separate event type, Simulated Card Read, to App.
            var eventTypeSimulateCardRead = new EventTypeInfo()
            {
                CommonName = "Simulate Card Read",
                MessageTemplateLong = "Simulate Card Read",
                MessageTemplateShort = "Simulate Card Read",
                Priority = 20
            };

            var monikersSimulateCardRead = new List<MonikerItem>();
            monikersSimulateCardRead.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-simulateCardRead"
            });
            var t55 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeSimulateCardRead);
            foreach (var m in monikersSimulateCardRead)
            {
                await MessagePump.WebClient.SetMonikerAsync(t55, m);
            }

            // The controller and downstream firmware commands are separate types, with nicknames
            // command-updateController and command-updateDownstream. Version10 later calls
            // DeleteMonikerAsync with the updateDownstream pair against the anti-passback type,
            // not against this one.
            var eventTypeControllerUpdateFirmware = new EventTypeInfo()
            {
                CommonName = "Update Controller Firmware",
                MessageTemplateLong = "Update Controller Firmware",
                MessageTemplateShort = "Update Controller Firmware",
                Priority = 20
            };

            var monikersControllerUpdateFirmware = new List<MonikerItem>();
            monikersControllerUpdateFirmware.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-updateController"
            });
            var t56 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeControllerUpdateFirmware);
            foreach (var m in monikersControllerUpdateFirmware)
            {
                await MessagePump.WebClient.SetMonikerAsync(t56, m);
            }

            var eventTypeDownstreamUpdateFirmware = new EventTypeInfo()
            {
                CommonName = "Update Downstream Firmware",
                MessageTemplateLong = "Update Downstream Firmware",
                MessageTemplateShort = "Update Downstream Firmware",
                Priority = 20
            };

            var monikersDownstreamUpdateFirmware = new List<MonikerItem>();
            monikersDownstreamUpdateFirmware.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-updateDownstream"
            });
            var t57 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeDownstreamUpdateFirmware);
            foreach (var m in monikersDownstreamUpdateFirmware)
            {
                await MessagePump.WebClient.SetMonikerAsync(t57, m);
            }

            // One Free Anti-Passback is created with an empty moniker list, so it has no moniker
            // after this step. Version10 finds it by this exact CommonName and then gives it one,
            // so the name must not change.
            var eventTypeOneFreeAPB = new EventTypeInfo()
            {
                CommonName = "One Free Anti-Passback",
                MessageTemplateLong = "One Free Anti-Passback",
                MessageTemplateShort = "One Free Anti-Passback",
                Priority = 20
            };

            var monikersOneFreeAPB = new List<MonikerItem>();
            // The type is added even though it has no monikers; the loop over the empty list
            // simply does not run.
            var t58 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeOneFreeAPB);
            foreach (var m in monikersOneFreeAPB)
            {
                await MessagePump.WebClient.SetMonikerAsync(t58, m);
            }

            // Activate and stop are two separate procedure commands. The stop type's CommonName
            // differs from its templates, which both describe stopping a paused procedure.
            var eventTypeActivateProcedure = new EventTypeInfo()
            {
                CommonName = "Activate Procedure",
                MessageTemplateLong = "Activate Procedure",
                MessageTemplateShort = "Activate Procedure",
                Priority = 20
            };

            var monikersActivateProcedure = new List<MonikerItem>();
            monikersActivateProcedure.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-activateProcedure"
            });
            var t60 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeActivateProcedure);
            foreach (var m in monikersActivateProcedure)
            {
                await MessagePump.WebClient.SetMonikerAsync(t60, m);
            }

            var eventTypeDeactivateProcedure = new EventTypeInfo()
            {
                CommonName = "Stop Procedure",
                MessageTemplateLong = "Stop a Paused Procedure",
                MessageTemplateShort = "Stop a Paused Procedure",
                Priority = 20
            };

            var monikersDeactivateProcedure = new List<MonikerItem>();
            monikersDeactivateProcedure.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-deactivateProcedure"
            });
            var t61 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, eventTypeDeactivateProcedure);
            foreach (var m in monikersDeactivateProcedure)
            {
                await MessagePump.WebClient.SetMonikerAsync(t61, m);
            }

            // Battery and tamper status are events, not commands. They go to App under the events
            // namespace, even though this step otherwise fills the commands app.
            var eventTypeControllerBattery = new EventTypeInfo()
            {
                CommonName = "Controller Battery Status",
                MessageTemplateLong = "Controller {Controller} Battery is {BatteryStatus}, Fault is {FaultStatus}",
                MessageTemplateShort = "Controller Battery Status",
                Priority = 20
            };

            var monikersControllerBattery = new List<MonikerItem>();
            monikersControllerBattery.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:controllerBattery"
            });
            // The owner passed here is App, so this type sits alongside the Version1 events and
            // not among the commands.
            var t62 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeControllerBattery);
            foreach (var m in monikersControllerBattery)
            {
                await MessagePump.WebClient.SetMonikerAsync(t62, m);
            }

            // The tamper long template names {Controller} and {Status}, while the battery template
            // above names {BatteryStatus} and {FaultStatus}.
            var eventTypeControllerTamper = new EventTypeInfo()
            {
                CommonName = "Controller Tamper Status",
                MessageTemplateLong = "Controller {Controller} Tamper is in {Status} state",
                MessageTemplateShort = "Controller Tamper Status",
                Priority = 20
            };

            var monikersControllerTamper = new List<MonikerItem>();
            monikersControllerTamper.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:controllerTamper"
            });
            var t63 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeControllerTamper);
            foreach (var m in monikersControllerTamper)
            {
                await MessagePump.WebClient.SetMonikerAsync(t63, m);
            }

            // Build 3 marks the commands app as created. Steps 6, 8, 10, 11, 13, 14, 15, 17, 18,
            // 20 and 26 call GetAppByApiKeyAsync for it, so it must exist before they run.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 3 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 3");
        }

        /// <summary>
        /// Adds controller command feedback events to App. One catch-all type for executed commands
        /// takes dozens of nicknames, and three further types cover simulated card reads, database
        /// preparation and preparation failure.
        /// </summary>
        static async Task Version4()
        {
            // Versions 19, 20, 23 and 24 find this type again through its command-329 moniker and
            // extend it with more nicknames, so that moniker must stay in the list below.
            var eventTypeCommandExecuted = new EventTypeInfo()
            {
                CommonName = "Controller Command Executed",
                MessageTemplateLong = "Controller Command Executed: {CommandName}",
                MessageTemplateShort = "Controller Command Executed",
                Priority = 20
            };

            // Each nickname is dorvevia:command- followed by a number, and each one becomes a
            // separate moniker on the same type. The trailing comma after the last item is allowed
            // in a C# collection initializer.
            var monikersCommandExecuted = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-1107"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-302"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-1105"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-501"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-301"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-3319"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-401"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-405"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-406"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-407"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-115"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-116"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-308"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-118"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-6304"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-7304"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-8304"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-1102"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-1121"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-307"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-114"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-211"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-502"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-309"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-310"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-1104"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-110"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-311"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-113"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-108"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-111"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-312"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-122"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-112"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-3305"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-206"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-3323"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-214"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-328"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-128"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-109"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-404"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-334"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-314"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-1103"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-117"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-313"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-329"
                },
            };
            
            var t64 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeCommandExecuted);
            // There is one SetMonikerAsync call per nickname, each awaited before the next. A
            // failure partway leaves the earlier monikers attached and the stored build at 3, so
            // the next run adds the type again and starts the list over.
            foreach (var m in monikersCommandExecuted)
            {
                await MessagePump.WebClient.SetMonikerAsync(t64, m);
            }


            // Simulated Card Read uses priority 150 and the same long template as the
            // executed-command type, with {CommandName}. Its only moniker is command-331.
            var eventTypeSimulatedCardRead = new EventTypeInfo()
            {
                CommonName = "Simulated Card Read",
                MessageTemplateLong = "Controller Command Executed: {CommandName}",
                MessageTemplateShort = "Simulated Card Read",
                Priority = 150
            };

            var monikersSimulatedCardRead = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-331"
                }
            };

            var t65 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeSimulatedCardRead);
            foreach (var m in monikersSimulatedCardRead)
            {
                await MessagePump.WebClient.SetMonikerAsync(t65, m);
            }

            // Database preparation gathers four nicknames under one type at priority 150:
            // prepareforpush and pushcommandqueue, each with and without a finished suffix. Its
            // long template is the same as the executed-command one.
            var eventTypeDatabasePreparation = new EventTypeInfo()
            {
                CommonName = "Controller Database Preparation",
                MessageTemplateLong = "Controller Command Executed: {CommandName}",
                MessageTemplateShort = "Controller Database Preparation",
                Priority = 150
            };

            var monikersDatabasePreparation = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-pushcommandqueue"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-prepareforpushfinished"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-prepareforpush"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-pushcommandqueuefinished"
                },
            };

            var t66 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeDatabasePreparation);
            foreach (var m in monikersDatabasePreparation)
            {
                await MessagePump.WebClient.SetMonikerAsync(t66, m);
            }

            // Preparation failed is the only type in this class with priority 255, the largest
            // value used here. Its long template has no placeholders and points readers to the raw
            // event data instead.
            var eventTypeDatabasePreparationFailed = new EventTypeInfo()
            {
                CommonName = "Controller Database Preparation Failed",
                MessageTemplateLong = "Controller Database failed to Prepare. Examine Raw Event Data for Diagnostic Information",
                MessageTemplateShort = "Controller Database Preparation Failed",
                Priority = 255
            };

            var monikersDatabasePreparationFailed = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:command-prepareforpushfailed"
                }
            };

            // The failed type gets one nickname, prepareforpushfailed, which is kept apart from
            // the four nicknames of the preparation type above.
            var t67 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, eventTypeDatabasePreparationFailed);
            foreach (var m in monikersDatabasePreparationFailed)
            {
                await MessagePump.WebClient.SetMonikerAsync(t67, m);
            }

            // Build 4 is written once all four types and their monikers exist.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 4 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 4");

        }

        /// <summary>
        /// Adds reader mode and controller status events to App, each with one or two nicknames.
        /// Nothing goes to the commands app in this step.
        /// </summary>
        static async Task Version5()
        {
            // Permanent and temporary reader mode changes are separate types, with nicknames
            // acrMode and tempAcrMode. Both templates use {Reader} and {Mode}.
            var readerMode = new EventTypeInfo()
            {
                CommonName = "Reader Mode Changed",
                MessageTemplateLong = "Reader {Reader} Mode changed to {Mode}",
                MessageTemplateShort = "Reader Mode Changed",
                Priority = 20
            };

            var monikersReaderMode = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:acrMode"
                }
            };

            var t68 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, readerMode);
            foreach (var m in monikersReaderMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(t68, m);
            }

            var tempReaderMode = new EventTypeInfo()
            {
                CommonName = "Temporary Reader Mode Changed",
                MessageTemplateLong = "Reader {Reader} Temporary Mode changed to {Mode}",
                MessageTemplateShort = "Temporary Reader Mode Changed",
                Priority = 20
            };
            var monikersTempReaderMode = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:tempAcrMode"
                }
            };

            var t69 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, tempReaderMode);
            foreach (var m in monikersTempReaderMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(t69, m);
            }

            // The controller events from here on use nicknames of the form dorvevia:0-1-N,
            // numbered 1 to 7 across five types.
            var controllerPowerupDiagnoticsInformation = new EventTypeInfo()
            {
                CommonName = "Controller Power-Up Diagnostics information",
                MessageTemplateLong = "Controller {Controller} Power-Up Diagnostics",
                MessageTemplateShort = "Controller Power-Up Diagnostics information",
                Priority = 20
            };

            var monikersControllerPowerupDiagnoticsInformation = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-1"
                }
            };

            var t70 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, controllerPowerupDiagnoticsInformation);
            foreach (var m in monikersControllerPowerupDiagnoticsInformation)
            {
                await MessagePump.WebClient.SetMonikerAsync(t70, m);
            }

            // Host communication status takes two nicknames, 0-1-2 and 0-1-3, and its long
            // template leaves the reported state to {Status}.
            var hostCommunicationStatus = new EventTypeInfo()
            {
                CommonName = "Host Communication status",
                MessageTemplateLong = "Controller {Controller} Host Communication status was {Status}",
                MessageTemplateShort = "Host Communication status",
                Priority = 20
            };

            var monikersHostCommunicationStatus = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-2"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-3"
                }
            };

            var t71 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, hostCommunicationStatus);
            foreach (var m in monikersHostCommunicationStatus)
            {
                await MessagePump.WebClient.SetMonikerAsync(t71, m);
            }

            // The overflow type has one nickname, 0-1-4. Its templates mention a preset limit, but
            // no limit is set anywhere here.
            var transactionCountOverflow = new EventTypeInfo()
            {
                CommonName = "Transaction Count Overflow",
                MessageTemplateLong = "Controller {Controller} Transaction Count Exceeds the Preset Limit",
                MessageTemplateShort = "Transaction Count Overflow",
                Priority = 20
            };

            var monikersTransactionCountOverflow = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-4"
                }
            };

            var t72 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, transactionCountOverflow);
            foreach (var m in monikersTransactionCountOverflow)
            {
                await MessagePump.WebClient.SetMonikerAsync(t72, m);
            }

            // Configuration save completed takes nicknames 0-1-5 and 0-1-6 and places a
            // {Configuration} name between the controller and the fixed text.
            var configurationSaveCompleted = new EventTypeInfo()
            {
                CommonName = "Configuration Save Completed",
                MessageTemplateLong = "Controller {Controller} {Configuration} Database Save Completed",
                MessageTemplateShort = "Configuration Save Completed",
                Priority = 20
            };

            var monikersConfigurationSaveCompleted = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-5"
                },
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-6"
                }
            };

            var t73 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, configurationSaveCompleted);
            foreach (var m in monikersConfigurationSaveCompleted)
            {
                await MessagePump.WebClient.SetMonikerAsync(t73, m);
            }

            // This is the last type in the 0-1-N group, with nickname 0-1-7.
            var cardDatabaseClearedBuffer = new EventTypeInfo()
            {
                CommonName = "Card Database Cleared due to SRAM buffer Overflow",
                MessageTemplateLong = "Controller {Controller} Card Database Cleared due to SRAM buffer Overflow",
                MessageTemplateShort = "Card Database Cleared due to SRAM buffer Overflow",
                Priority = 20
            };

            var monikersCardDatabaseClearedBuffer = new List<MonikerItem>()
            {
                new MonikerItem(){
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:0-1-7"
                }
            };

            var t74 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, cardDatabaseClearedBuffer);
            foreach (var m in monikersCardDatabaseClearedBuffer)
            {
                await MessagePump.WebClient.SetMonikerAsync(t74, m);
            }

            // Build 5 is written after all seven monikers of the group are attached.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 5 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 5");
        }

        /// <summary>
        /// Adds reader, input, output and reader-tamper status events to App. It also adds a
        /// command for driving an output to the commands app, which it fetches by API key partway
        /// through the step.
        /// </summary>
        static async Task Version6()
        {
            // Reader REX status names three values in its long template: {Reader}, {Rex} and
            // {Status}.
            var readerRex = new EventTypeInfo()
            {
                CommonName = "Reader Rex Status",
                MessageTemplateLong = "Reader {Reader} Rex {Rex} status is {Status}",
                MessageTemplateShort = "Reader Rex Status",
                Priority = 20
            };

            var monikersReaderRex = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:readerRexStatus"
                }
            };

            var t75 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, readerRex);
            foreach (var m in monikersReaderRex)
            {
                await MessagePump.WebClient.SetMonikerAsync(t75, m);
            }

            // Input and output status are parallel types, with nicknames inputStatus and
            // outputStatus and templates of the form name - {Status}.
            var inputStatus = new EventTypeInfo()
            {
                CommonName = "Input Status",
                MessageTemplateLong = "Input {Input} - {Status}",
                MessageTemplateShort = "Input Status",
                Priority = 20
            };

            var monikersInputStatus = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:inputStatus"
                }
            };
            var t76 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, inputStatus);
            foreach (var m in monikersInputStatus)
            {
                await MessagePump.WebClient.SetMonikerAsync(t76, m);
            }

            var outputStatus = new EventTypeInfo()
            {
                CommonName = "Output Status",
                MessageTemplateLong = "Output {Output} - {Status}",
                MessageTemplateShort = "Output Status",
                Priority = 20
            };

            var monikersOutputStatus = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:outputStatus"
                }
            };
            var t77 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, outputStatus);
            foreach (var m in monikersOutputStatus)
            {
                await MessagePump.WebClient.SetMonikerAsync(t77, m);
            }

            // This is the first lookup of the commands app by its API key. It relies on Version3
            // having created the app, and the result is used only for the output command below.
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            // Unlike the Version3 commands, this command's long template has placeholders,
            // {Output} and {Command}.
            var outputStatusCommand = new EventTypeInfo()
            {
                CommonName = "Command Output",
                MessageTemplateLong = "Output {Output} Commanded - {Command}",
                MessageTemplateShort = "Command Output",
                Priority = 20
            };

            var monikersOuputCommand = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-output"
                }
            };
            // The owner here is dorveviaCommandApp, while the reader tamper type below goes back
            // to App.
            var t78 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, outputStatusCommand);
            foreach (var m in monikersOuputCommand)
            {
                await MessagePump.WebClient.SetMonikerAsync(t78, m);
            }


            // Reader tamper is its own type with nickname readerTamper, separate from the
            // controller and downstream tamper types added in earlier steps.
            var readerTamper = new EventTypeInfo()
            {
                CommonName = "Reader Tamper Status",
                MessageTemplateLong = "Reader {Reader} Tamper - {Status}",
                MessageTemplateShort = "Reader Tamper Status",
                Priority = 20
            };

            var monikersReaderTamper = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:readerTamper"
                }
            };
            var t79 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, readerTamper);
            foreach (var m in monikersReaderTamper)
            {
                await MessagePump.WebClient.SetMonikerAsync(t79, m);
            }


            // Build 6 is written only after both apps have been updated. A failure in the command
            // lookup leaves build 5, and the next run repeats the three status types before it.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 6 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 6");
        }

        /// <summary>
        /// Adds one local area status event to App, with nickname dorvevia:area and a template
        /// naming {Area} and {Status}, then records build 7.
        /// </summary>
        static async Task Version7()
        {
            var localArea = new EventTypeInfo()
            {
                CommonName = "Local Area Status",
                MessageTemplateLong = "Local Area {Area} - {Status}",
                MessageTemplateShort = "Local Area Status",
                Priority = 20
            };

            var monikersLocalArea = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:area"
                }
            };
            var t80 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, localArea);
            foreach (var m in monikersLocalArea)
            {
                await MessagePump.WebClient.SetMonikerAsync(t80, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 7 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 7");
        }

        /// <summary>
        /// Adds four anti-passback and area commands to the commands app and a hardware status
        /// event to App. That event is the only type in this class marked NonLogging.
        /// </summary>
        static async Task Version8()
        {
            // The app is fetched first because every command below needs it as the owner.
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            // This per-person free pass is a new type, in addition to the One Free Anti-Passback
            // command from Version3, and it has its own nickname, command-oneFreeApb.
            var commandOneFreeApb = new EventTypeInfo()
            {
                CommonName = "One Free APB Pass for a person",
                MessageTemplateLong = "One Free APB Pass for {Person}",
                MessageTemplateShort = "One Free APB Pass",
                Priority = 20
            };

            var monikersCommandOneFreeApb = new List<MonikerItem>();

            // Each command in this step adds its moniker to a new list in a single statement. The
            // effect is the same as the longer initializers used elsewhere.
            monikersCommandOneFreeApb.Add(new MonikerItem() { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-oneFreeApb" });

            var t81 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandOneFreeApb);
            foreach (var m in monikersCommandOneFreeApb)
            {
                await MessagePump.WebClient.SetMonikerAsync(t81, m);
            }

            // The area variant adds {Area} to the person variant's template and has its own
            // nickname, command-oneFreeApbPerson.
            var commandOneFreeApbPerson = new EventTypeInfo()
            {
                CommonName = "One Free APB Pass for a person at a designated area",
                MessageTemplateLong = "One Free APB Pass for {Person} at {Area}",
                MessageTemplateShort = "One Free APB Pass at Area",
                Priority = 20
            };

            var monikersCommandOneFreeApbPerson = new List<MonikerItem>();

            monikersCommandOneFreeApbPerson.Add(new MonikerItem() { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-oneFreeApbPerson" });

            var t82 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandOneFreeApbPerson);
            foreach (var m in monikersCommandOneFreeApbPerson)
            {
                await MessagePump.WebClient.SetMonikerAsync(t82, m);
            }

            // Moving a person names both {Person} and {Area} and uses nickname command-movePerson.
            var commandMovePerson = new EventTypeInfo()
            {
                CommonName = "Move Person to Area",
                MessageTemplateLong = "Move {Person} to Area {Area}",
                MessageTemplateShort = "Move Person to Area",
                Priority = 20
            };

            var monikersCommandMovePerson = new List<MonikerItem>();

            monikersCommandMovePerson.Add(new MonikerItem() { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-movePerson" });

            var t83 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandMovePerson);
            foreach (var m in monikersCommandMovePerson)
            {
                await MessagePump.WebClient.SetMonikerAsync(t83, m);
            }

            // Free APB at Area names only {Area}. With the two before it, this step makes three
            // separate anti-passback command types.
            var commandFreeApbAtArea = new EventTypeInfo()
            {
                CommonName = "One Free APB at Area",
                MessageTemplateLong = "One Free APB at Area {Area}",
                MessageTemplateShort = "One Free APB at Area",
                Priority = 20
            };

            var monikersCommandFreeApbAtArea = new List<MonikerItem>();

            monikersCommandFreeApbAtArea.Add(new MonikerItem() { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-freeApbAtArea" });

            var t84 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandFreeApbAtArea);
            foreach (var m in monikersCommandFreeApbAtArea)
            {
                await MessagePump.WebClient.SetMonikerAsync(t84, m);
            }

            // NonLogging is set to true only here. Every other type leaves it unset, so whatever
            // EventTypeInfo defaults to applies to them.
            var hardwareStatusChangeEvent = new EventTypeInfo()
            {
                CommonName = "Hardware Status Changed",
                MessageTemplateLong = "Hardware Status Changed for {Hardware}",
                MessageTemplateShort = "Hardware Status Changed",
                Priority = 20,
                NonLogging = true
            };
            var monikersHardwareStatusChangeEvent = new List<MonikerItem>();
            monikersHardwareStatusChangeEvent.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:hardwareStatus"
            });

            // This type is added to App under the events namespace, unlike the four command types
            // before it.
            var t85 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, hardwareStatusChangeEvent);
            foreach (var m in monikersHardwareStatusChangeEvent)
            {
                await MessagePump.WebClient.SetMonikerAsync(t85, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 8 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 8");
        }

        /// <summary>
        /// Adds a trigger-active event and a procedure status event to App, then records build 9.
        /// </summary>
        static async Task Version9()
        {
            // The type is added to App under the events namespace, with nickname dorvevia:17-12-2.
            // The word Command in the list variable's name has no effect.
            var triggerActive = new EventTypeInfo()
            {
                CommonName = "Trigger became Active",
                MessageTemplateLong = "Trigger {Trigger} is Active",
                MessageTemplateShort = "Trigger became Active",
                Priority = 20
            };

            var monikersCommandTriggerActive = new List<MonikerItem>();

            monikersCommandTriggerActive.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:17-12-2" });

            var t86 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, triggerActive);
            foreach (var m in monikersCommandTriggerActive)
            {
                await MessagePump.WebClient.SetMonikerAsync(t86, m);
            }
            // Procedure status is an event in App with nickname procedureStatus, separate from the
            // activate and stop procedure commands in the commands app.
            var procedureStatus = new EventTypeInfo()
            {
                CommonName = "Procedure Status Changed",
                MessageTemplateLong = "Procedure {Procedure} Status is {Status}",
                MessageTemplateShort = "Procedure Status Changed",
                Priority = 20
            };

            var monikersProcedureStatus = new List<MonikerItem>();

            monikersProcedureStatus.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:procedureStatus" });

            var t87 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, procedureStatus);
            foreach (var m in monikersProcedureStatus)
            {
                await MessagePump.WebClient.SetMonikerAsync(t87, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 9 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 9");
        }

        /// <summary>
        /// Adds linking-mode and reader firmware commands and a reader extended-features event. It
        /// then changes the monikers on the One Free Anti-Passback command created in Version3.
        /// </summary>
        static async Task Version10()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            // Start and abort linking mode are two separate command types, each with one nickname.
            var commandStartLinkingMode = new EventTypeInfo()
            {
                CommonName = "Start Linking Mode",
                MessageTemplateLong = "Start Linking Mode",
                MessageTemplateShort = "Start Linking Mode",
                Priority = 20
            };

            var monikersCommandStartLinkingMode = new List<MonikerItem>();

            monikersCommandStartLinkingMode.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-startLinkingMode"
            });
            var t88 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandStartLinkingMode);
            foreach (var m in monikersCommandStartLinkingMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(t88, m);
            }

            var commandAbortLinkingMode = new EventTypeInfo()
            {
                CommonName = "Abort Linking Mode",
                MessageTemplateLong = "Abort Linking Mode",
                MessageTemplateShort = "Abort Linking Mode",
                Priority = 20
            };

            var monikerCommandAbortLinkingMode = new List<MonikerItem>();
            monikerCommandAbortLinkingMode.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-abortLinkingMode"
            });
            var t89 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandAbortLinkingMode);
            foreach (var m in monikerCommandAbortLinkingMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(t89, m);
            }

            // Reader firmware update adds to the controller and downstream firmware commands from
            // Version3, with nickname command-updateReaderFirmware.
            var commandUpReaderFirmware = new EventTypeInfo()
            {
                CommonName = "Update Reader Firmware",
                MessageTemplateLong = "Update Reader Firmware",
                MessageTemplateShort = "Update Reader Firmware",
                Priority = 20
            };

            var monikerCommandUpReaderFirmware = new List<MonikerItem>();
            monikerCommandUpReaderFirmware.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-updateReaderFirmware"
            });
            var t90 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandUpReaderFirmware);
            foreach (var m in monikerCommandUpReaderFirmware)
            {
                await MessagePump.WebClient.SetMonikerAsync(t90, m);
            }

            // The features event goes to App and places a {Feature} name between the reader and
            // the status.
            var extendedFeatures = new EventTypeInfo()
            {
                CommonName = "Reader Extended Features Status",
                MessageTemplateLong = "Reader {Reader} - {Feature} is {Status}",
                MessageTemplateShort = "Reader Extended Features Status",
                Priority = 20
            };

            var monikersEtFeature = new List<MonikerItem>();

            monikersEtFeature.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:schlageStatus" });

            var t91 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, extendedFeatures);
            foreach (var m in monikersEtFeature)
            {
                await MessagePump.WebClient.SetMonikerAsync(t91, m);
            }


            // Loads every event type of the commands app and picks the one whose CommonName equals
            // One Free Anti-Passback exactly. SingleOrDefault returns null when none matches but
            // throws when more than one does; Run would then catch and log the exception, leaving
            // build 9.
            var oneFreeAPB = (await MessagePump.WebClient.GetEventTypesAsync(dorveviaCommandApp)).SingleOrDefault(x => x.CommonName == "One Free Anti-Passback");
            // When no type has that name, both moniker changes are skipped and the step still
            // records build 10, so they are not tried again.
            if (oneFreeAPB != null)
            {
                // Calls DeleteMonikerAsync on the found type with the commands namespace and the
                // updateDownstream nickname, before the new moniker is attached.
                await MessagePump.WebClient.DeleteMonikerAsync(oneFreeAPB, "DorveviaServiceCommands", "dorvevia:command-updateDownstream");
                // Attaches command-globalFreeAPB to the found type, which gives a nickname to the
                // type that Version3 created without one.
                await MessagePump.WebClient.SetMonikerAsync(oneFreeAPB, new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-globalFreeAPB"
                });
            }

            // Build 10 is written whether or not the anti-passback type was found above.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 10 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 10");
        }


        /// <summary>
        /// Public, like every step from here on, so code outside Run can call it, and doing so
        /// writes build 11 regardless of the stored value. It adds the send-host-response command
        /// to the commands app.
        /// </summary>
        public static async Task Version11()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandSendHostResponse = new EventTypeInfo()
            {
                CommonName = "Send Host Response",
                MessageTemplateLong = "Send Host Response",
                MessageTemplateShort = "Send Host Response",
                Priority = 20
            };

            var monikersCommandSendHostResponse = new List<MonikerItem>();

            monikersCommandSendHostResponse.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-sendHostResponse"
            });
            // One command type with one nickname, command-sendHostResponse, added to the commands
            // app fetched just above.
            var t92 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandSendHostResponse);
            foreach (var m in monikersCommandSendHostResponse)
            {
                await MessagePump.WebClient.SetMonikerAsync(t92, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 11 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 11");
        }

        /// <summary>
        /// Adds a long-disconnect event to App at priority 200, the same value as the forced-open
        /// door types in Version1.
        /// </summary>
        public static async Task Version12()
        {
            // This is the first type here whose short template also contains a placeholder,
            // {Controller}. The long template adds {Timeout} seconds, but no timeout value is set
            // in this class.
            var longDisconnect = new EventTypeInfo()
            {
                CommonName = "Controller Disconnected (Long Time)",
                MessageTemplateLong = "Controller {Controller} has been disconnected for {Timeout} seconds",
                MessageTemplateShort = "Controller {Controller} Disconnected (Long Time)",
                Priority = 200
            };

            var monikersLongDisconnect = new List<MonikerItem>();

            monikersLongDisconnect.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:longDisconnect"
            });
            var t93 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, longDisconnect);
            foreach (var m in monikersLongDisconnect)
            {
                await MessagePump.WebClient.SetMonikerAsync(t93, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 12 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 12");
        }

        /// <summary>
        /// Adds the set-area-occupancy command to the commands app and records build 13.
        /// </summary>
        public static async Task Version13()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandSetAreaOccupancy = new EventTypeInfo()
            {
                CommonName = "Set Occupancy for an area",
                MessageTemplateLong = "Set Occupancy for an area",
                MessageTemplateShort = "Set Occupancy for an area",
                Priority = 20
            };

            var monikersCommandSetAreaOccupancy = new List<MonikerItem>();

            monikersCommandSetAreaOccupancy.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:command-setAreaOccupancy"
            });
            // The command gets one nickname, command-setAreaOccupancy. Like the other commands in
            // the app, its templates are plain text.
            var t94 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandSetAreaOccupancy);
            foreach (var m in monikersCommandSetAreaOccupancy)
            {
                await MessagePump.WebClient.SetMonikerAsync(t94, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 13 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 13");
        }

        /// <summary>
        /// Adds install and remove package commands to the commands app.
        /// </summary>
        public static async Task Version14()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandInstallPackage = new EventTypeInfo()
            {
                CommonName = "Install or Update Add-on Package",
                MessageTemplateLong = "Install or Update Add-on Package",
                MessageTemplateShort = "Install or Update Add-on Package",
                Priority = 20
            };

            var monikersCommandInstallPackage = new List<MonikerItem>();

            // The nicknames installPackage and removePackage have no command- prefix after
            // dorvevia:, unlike most command nicknames, and lookups must use them as written.
            monikersCommandInstallPackage.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:installPackage"
            });
            var t95 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandInstallPackage);
            foreach (var m in monikersCommandInstallPackage)
            {
                await MessagePump.WebClient.SetMonikerAsync(t95, m);
            }
            // Remove is a separate type from install. Each is added and given its moniker before
            // the next one is built.
            var commandRemovePackage = new EventTypeInfo()
            {
                CommonName = "Remove Add-on Package",
                MessageTemplateLong = "Remove Add-on Package",
                MessageTemplateShort = "Remove Add-on Package",
                Priority = 20
            };

            var monikersCommandRemovePackage = new List<MonikerItem>();

            monikersCommandRemovePackage.Add(new MonikerItem()
            {
                Namespace = "DorveviaServiceCommands",
                Nickname = "dorvevia:removePackage"
            });
            var t96 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandRemovePackage);
            foreach (var m in monikersCommandRemovePackage)
            {
                await MessagePump.WebClient.SetMonikerAsync(t96, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 14 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 14");
        }

        /// <summary>
        /// Adds the simulate-key-press command to the commands app and records build 15.
        /// </summary>
        public static async Task Version15()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandSimulateKeyPress = new EventTypeInfo()
            {
                CommonName = "Simulate Key Press",
                MessageTemplateLong = "Simulate Key Press",
                MessageTemplateShort = "Simulate Key Press",
                Priority = 20
            };

            var monikersCommandSimulateKeyPress = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-simulateKeyPress"
                }
            };
            // Added with its single nickname, command-simulateKeyPress, in the same
            // add-then-attach order as the other commands.
            var t98 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandSimulateKeyPress);
            foreach (var m in monikersCommandSimulateKeyPress)
            {
                await MessagePump.WebClient.SetMonikerAsync(t98, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 15 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 15");

        }
        
        /// <summary>
        /// Adds two status events to App, one for a reader device and one for floors. In both, the
        /// short template is the same string as the long one.
        /// </summary>
        public static async Task Version16()
        {
            // The long and short templates are the same string, with {Reader} and {Status}.
            var otisDEC = new EventTypeInfo()
            {
                CommonName = "Otis DEC Status",
                MessageTemplateLong = "Otis DEC {Reader} is {Status}",
                MessageTemplateShort = "Otis DEC {Reader} is {Status}",
                Priority = 20
            };

            var monikersOtisDEC = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:otisDEC"
                }
            };
            var t99 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, otisDEC);
            foreach (var m in monikersOtisDEC)
            {
                await MessagePump.WebClient.SetMonikerAsync(t99, m);
            }

            // Floor status adds {FloorNumber}, and {Reader} is the name that fills the elevator
            // position in the text.
            var floorStatus = new EventTypeInfo()
            {
                CommonName = "Floor Status",
                MessageTemplateLong = "Floor {FloorNumber} is {Status} on elevator {Reader}",
                MessageTemplateShort = "Floor {FloorNumber} is {Status} on elevator {Reader}",
                Priority = 20
            };

            var monikerFloorStatus = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceEvents",
                    Nickname = "dorvevia:floorStatus"
                }
            };

            var t100 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, floorStatus);
            foreach (var m in monikerFloorStatus)
            {
                await MessagePump.WebClient.SetMonikerAsync(t100, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 16 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 16");

        }

        /// <summary>
        /// Adds two mask-clearing commands to the commands app, each with one nickname.
        /// </summary>
        public static async Task Version17()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var koneDopClearMask = new EventTypeInfo()
            {
                CommonName = "Clear KONE DOP Global Mask",
                MessageTemplateLong = "Clear KONE DOP Global Mask",
                MessageTemplateShort = "Clear KONE DOP Global Mask",
                Priority = 20
            };
            var monikersKoneDopClearMask = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-clearKoneDopMask"
                }
            };
            // Each command is added and given its moniker before the next one is built. A failure
            // on the second command leaves the first in place, with build 16 still stored.
            var t101 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, koneDopClearMask);
            foreach (var m in monikersKoneDopClearMask)
            {
                await MessagePump.WebClient.SetMonikerAsync(t101, m);
            }

            var koneCopClearMask = new EventTypeInfo()
            {
                CommonName = "Clear KONE COP Global Mask",
                MessageTemplateLong = "Clear KONE COP Global Mask",
                MessageTemplateShort = "Clear KONE COP Global Mask",
                Priority = 20
            };
            var monikersKoneCopClearMask = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-clearKoneCopMask"
                }
            };
            var t102 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, koneCopClearMask);
            foreach (var m in monikersKoneCopClearMask)
            {
                await MessagePump.WebClient.SetMonikerAsync(t102, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 17 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 17");

        }

        /// <summary>
        /// Adds the set-mask-configuration command to the commands app and records build 18.
        /// </summary>
        public static async Task Version18()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandSetKoneMask = new EventTypeInfo()
            {
                CommonName = "Set KONE Mask Configuration",
                MessageTemplateLong = "Set KONE Mask Configuration",
                MessageTemplateShort = "Set KONE Mask Configuration",
                Priority = 20
            };
            // The list's variable name repeats one from Version3, but it is local to this method.
            // Its only item is the set-mask nickname.
            var monikersDeactivateProcedure = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-setKoneMask"
                }
            };
            var t103 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandSetKoneMask);
            foreach (var m in monikersDeactivateProcedure)
            {
                await MessagePump.WebClient.SetMonikerAsync(t103, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 18 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 18");

        }

        /// <summary>
        /// Creates no types. It finds the executed-command type from Version4 by one of its
        /// monikers and attaches four more nicknames to it.
        /// </summary>
        public static async Task Version19()
        {
            // The lookup key is the events namespace plus dorvevia:command-329, the last nickname
            // in Version4's list. That moniker has to stay attached for this step, and for
            // Versions 20, 23 and 24, to reach the right type.
            var controllerCommandEventType = await MessagePump.WebClient.GetEventTypeForAppByMonikerAsync(App, new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:command-329"
            });

            // Each SetMonikerAsync call adds one nickname, 503, 504, 339 and then 1101. Afterwards
            // all four lead to the same executed-command type as the Version4 nicknames.
            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-503" });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-504" });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-339" });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-1101" });




            // Build 19 is written after the four attachments. If one of them fails, the next run
            // looks the type up again and repeats all four.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 19 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 19");

        }

        /// <summary>
        /// Adds the passthrough command to the commands app, attaches one more nickname to the
        /// executed-command type, and adds a passthrough response event to App.
        /// </summary>
        public static async Task Version20()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandOsdpPassthrough = new EventTypeInfo()
            {
                CommonName = "Send OSDP Passthrough command",
                MessageTemplateLong = "Send OSDP Passthrough command",
                MessageTemplateShort = "Send OSDP Passthrough command",
                Priority = 20
            };
            var monikersSendOsdpPassthrough = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-sendOsdpPassthrough"
                }
            };
            // The passthrough command gets nickname command-sendOsdpPassthrough in the commands
            // namespace.
            var t104 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandOsdpPassthrough);
            foreach (var m in monikersSendOsdpPassthrough)
            {
                await MessagePump.WebClient.SetMonikerAsync(t104, m);
            }

            // This is the same lookup by command-329 as in Version19, done again because no step
            // keeps the type object. The result then receives command-337.
            var controllerCommandEventType = await MessagePump.WebClient.GetEventTypeForAppByMonikerAsync(App, new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:command-329"
            });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
                new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-337" });

            // The variables et105 and e105 only hold the description and the returned type. The
            // response's short template repeats the long one, naming {Reader}.
            var et105 = new EventTypeInfo()
            {
                CommonName = "OSDP Passthrough Response",
                MessageTemplateLong = "OSDP Passthrough Response from {Reader}",
                MessageTemplateShort = "OSDP Passthrough Response from {Reader}",
                Priority = 20
            };

            var monikers105 = new List<MonikerItem>();

            monikers105.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:osdpPassthrough" });

            var e105 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, et105);
            foreach (var m in monikers105)
            {
                await MessagePump.WebClient.SetMonikerAsync(e105, m);
            }

            // Build 20 is written after the command, the extra nickname and the response event are
            // all in place.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 20 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 20");
        }

        /// <summary>
        /// Adds one secure-channel status event to App, with nickname osdpStatus, and records build
        /// 21.
        /// </summary>
        public static async Task Version21()
        {
            // The long and short templates are the same string, with {Reader} and {Status}.
            var et106 = new EventTypeInfo()
            {
                CommonName = "OSDP Secure Channel Status",
                MessageTemplateLong = "OSDP Secure Channel for {Reader} is {Status}",
                MessageTemplateShort = "OSDP Secure Channel for {Reader} is {Status}",
                Priority = 20
            };

            var monikers106 = new List<MonikerItem>();

            monikers106.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:osdpStatus" });

            var e106 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, et106);
            foreach (var m in monikers106)
            {
                await MessagePump.WebClient.SetMonikerAsync(e106, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 21 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 21");
        }

        /// <summary>
        /// Adds a controller type mismatch event to App at priority 100 and records build 22.
        /// </summary>
        public static async Task Version22()
        {
            // The names et106, monikers106 and e106 repeat those in Version21, but each method has
            // its own locals, so nothing is shared between them.
            var et106 = new EventTypeInfo()
            {
                CommonName = "Controller Type Mismatch",
                MessageTemplateLong = "Controller Type Mismatch",
                MessageTemplateShort = "Controller Type Mismatch",
                Priority = 100
            };

            var monikers106 = new List<MonikerItem>();

            // The templates of this type carry no placeholders, so its only distinguishing data is
            // the nickname controllerTypeMismatch.
            monikers106.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:controllerTypeMismatch" });

            var e106 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, et106);
            foreach (var m in monikers106)
            {
                await MessagePump.WebClient.SetMonikerAsync(e106, m);
            }
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 22 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 22");
        }

        /// <summary>
        /// Attaches command-208 to the executed-command type and adds an event for a disabled
        /// controller that is trying to connect.
        /// </summary>
        public static async Task Version23()
        {
            // The type is looked up again by command-329 in this step, because the object from
            // Version20 is not kept anywhere.
            var controllerCommandEventType = await MessagePump.WebClient.GetEventTypeForAppByMonikerAsync(App, new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:command-329"
            });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-208" });

            // Priority 100, the same as the type mismatch event from Version22. Both of its
            // templates name {Controller}.
            var et107 = new EventTypeInfo()
            {
                CommonName = "Disabled Controller Trying to Connect",
                MessageTemplateLong = "Disabled Controller {Controller} is Trying to Connect",
                MessageTemplateShort = "Disabled Controller {Controller}is Trying to Connect",
                Priority = 100
            };

            var monikers107 = new List<MonikerItem>();

            monikers107.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:disabledController" });

            var e107 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, et107);
            foreach (var m in monikers107)
            {
                await MessagePump.WebClient.SetMonikerAsync(e107, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 23 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 23");
        }

        /// <summary>
        /// Like Version19, this step adds no types. It attaches command-2103 and command-3103 to
        /// the executed-command type found by command-329.
        /// </summary>
        public static async Task Version24()
        {
            var controllerCommandEventType = await MessagePump.WebClient.GetEventTypeForAppByMonikerAsync(App, new MonikerItem()
            {
                Namespace = "DorveviaServiceEvents",
                Nickname = "dorvevia:command-329"
            });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-2103" });

            await MessagePump.WebClient.SetMonikerAsync(controllerCommandEventType,
            new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-3103" });


            // Build 24 is written after both attachments; if either fails, the next run repeats
            // the lookup and both attachments.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 24 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 24");

        }

        /// <summary>
        /// Adds a command-rejected event to App at priority 25, the only type in this class with
        /// that value.
        /// </summary>
        public static async Task Version25()
        {
            // The templates name {CommandName}, as the executed-command templates from Version4
            // do, but rejections are a separate type with nickname dorvevia:rejected.
            var et107 = new EventTypeInfo()
            {
                CommonName = "Command Rejected by Controller",
                MessageTemplateLong = "Command Rejected by Controller: {CommandName}",
                MessageTemplateShort = "Command Rejected by Controller: {CommandName}",
                Priority = 25
            };

            var monikers107 = new List<MonikerItem>();

            monikers107.Add(new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:rejected" });

            var e107 = await MessagePump.WebClient.AddEventTypeToAppAsync(App, et107);
            foreach (var m in monikers107)
            {
                await MessagePump.WebClient.SetMonikerAsync(e107, m);
            }

            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 25 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 25");
            
        }

        /// <summary>
        /// Adds the set-temporary-reader-mode command to the commands app and records build 26.
        /// That number equals the length of the versions array in Run, so the loop there has
        /// nothing left to run afterwards.
        /// </summary>
        public static async Task Version26()
        {
            var dorveviaCommandApp = await MessagePump.WebClient.GetAppByApiKeyAsync(MessagePump.Root, "DorveviaCommands");

            var commandTempMode = new EventTypeInfo()
            {
                CommonName = "Set Temporary Reader Mode",
                MessageTemplateLong = "Set Temporary Reader Mode",
                MessageTemplateShort = "Set Temporary Reader Mode",
                Priority = 20
            };

            var monikersCommandTempMode = new List<MonikerItem>()
            {
                new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-tempMode"
                }
            };

            // The command gets nickname command-tempMode, separate from the tempAcrMode nickname
            // on the temporary mode event that Version5 added to App.
            var t108 = await MessagePump.WebClient.AddEventTypeToAppAsync(dorveviaCommandApp, commandTempMode);
            foreach (var m in monikersCommandTempMode)
            {
                await MessagePump.WebClient.SetMonikerAsync(t108, m);
            }
            // Build 26 is the highest number any step writes. A Version27 would have to write 27
            // and be appended to the array in Run before Run could pick it up.
            await MessagePump.WebClient.SetMetadataAsync(App, "DorveviaServiceBuild", new AppBuild() { Build = 26 });
            Serilog.Log.Information("Finished Updating Dorvevia Service Static Data to Version: 26");
        }
    }

}
