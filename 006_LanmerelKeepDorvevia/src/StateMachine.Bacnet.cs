/*
 * Refreshes the controller model from the web client and, when that model is one of three
 * controller kinds with BACnet enabled, runs a BACnet login, names each BACnet-flagged input and
 * output point, then sends one permission request covering them all. Each step is awaited in order
 * and receives the same timestamp and database flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Dorvevia.ScpdNet.Wrapper;
namespace Lanmerel.Keep.Dorvevia
{
    public partial class StateMachine
    {
        #region Methods ([Utility])
        public async Task UpdateBacnet(DateTime? lastUpdatedOn, bool isForDb = false)
        {
            // Any fetch failure is swallowed, so the current ControllerModel is kept and the
            // method carries on with it.
            try
            {
                var controllerModel = (await MessagePump.WebClient.GetByIdsAsync(new[] { this.ControllerModel.Key }))
                        .OfType<DorveviaControllerInfo>().SingleOrDefault();
                // No match leaves the model unchanged; more than one match makes SingleOrDefault
                // throw, which the catch absorbs.
                if (controllerModel != null)
                    this.ControllerModel = controllerModel;
            }
            catch (Exception)
            {
            }

            // EnableBacnet is compared with == true, so a null value counts as disabled.
            bool enableBacnet = this.ControllerModel is Ax_SscInfo acsInfo && acsInfo.EnableBacnet == true
                                    || this.ControllerModel is Ep4502Info ep4502Info && ep4502Info.EnableBacnet == true
                                    || this.ControllerModel is Lp4502Info lp4502Info && lp4502Info.EnableBacnet == true;
            if (enableBacnet)
            {
                await WebServicesLogin2250Bacnet(lastUpdatedOn, isForDb);

                // Only points whose BacnetReadOnly has a value take part.
                var inputs = this.Inputs.Where(x => x.BacnetReadOnly != null).OfType<DorveviaPeripheralInfo>();
                var outputs = this.Outputs.Where(x => x.BacnetReadOnly != null).OfType<DorveviaPeripheralInfo>();
                List<LOGIN_RESOURCE_SPEC> loginResourceSpecs = new List<LOGIN_RESOURCE_SPEC>();

                List<DorveviaPeripheralInfo> readersAndInputsAndOutputs = new List<DorveviaPeripheralInfo>();
                readersAndInputsAndOutputs.AddRange(inputs);
                readersAndInputsAndOutputs.AddRange(outputs);

                foreach (var ioObj in readersAndInputsAndOutputs)
                {
                    await ConfigurePointName125(ioObj, lastUpdatedOn, isForDb);

                    // Read-only points get flag 0, others 1; type is 7 for inputs, 8 for outputs,
                    // else 9. A writable output at index 3 gives flags 1, number 3, type 8.
                    loginResourceSpecs.Add(new LOGIN_RESOURCE_SPEC
                    {
                        nResourceCount = 1,
                        nResourceFlags = (short)(ioObj.BacnetReadOnly == true ? 0 : 1),
                        nResourceNumber = (short)ioObj.ControllerIndex,
                        nResourceType = (short)(ioObj is DorveviaInputInfo ? 7 : ioObj is DorveviaOutputInfo ? 8 : 9),
                    });
                }
                // Skips the permission call when no point qualified.
                if (loginResourceSpecs.Any())
                {
                    await WebServicePermissions2251(0, loginResourceSpecs,
                        lastUpdatedOn, isForDb);
                }
            }
        }
        #endregion
    }
}
