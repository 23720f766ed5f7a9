/*
 * Checks a DICOM server by opening an association with a chosen set of presentation contexts, then
 * reports which ones the server accepted as a Prtg object written to standard output. The
 * command-line items are registered on the shared Config instance and parsed. Their values are
 * then read back by name. The device value picks which abstract syntaxes are proposed alongside
 * Verification, and each proposed context offers two transfer syntaxes. After Send and Release,
 * each context's negotiation result becomes one result entry, while any failure that is caught
 * prints a single error object instead.
 */
using System;
using System.Collections.Generic;
using Lordalix.Config;
using Lordalix.Xml;
using Dicom.Network;
using Dicom;

namespace Lordalix
{
    class Program
    {
        static void Main(string[] args)
        {
            // Every handled exit path assigns prtg and prints it once, so each run writes one
            // object: either the OK report or one error.
            Prtg prtg;

            #region commandline parameter configuration

            // The items must be added before parseArguments runs, and the parsed values are then
            // read back from this same instance by name.
            Config.Config config = Config.Config.Instance;
            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true));
            config.Items.Add(new ConfigItem("CallingAE", "callingAE", "Calling AET of DICOM SCU", true));
            config.Items.Add(new ConfigItem("CalledAE", "calledAE", "Called AET of DICOM SCP", true));
            // The port item is given 443 and is bounded to 1 through 65535.
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443)
            {
                Minimum = 1,
                Maximum = 65535
            });
            config.Items.Add(new ConfigItem("Device", "device", "DICOM device type", false));
            // The value is in seconds, because it is multiplied by 1000 before WaitForAssociation,
            // so the 60 given here becomes 60000 milliseconds.
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            #endregion

            string message;
            // When parsing fails, the parser's message is printed with an "error " prefix and no
            // connection is attempted.
            if (!config.parseArguments(args, out message))
            {
                prtg = new Prtg("error " + message, true);
                Console.WriteLine(prtg);
                return;
            }

            var host = config["Host"] as string;
            var callingAE = config["CallingAE"] as string;
            var calledAE = config["CalledAE"] as string;
            var port = (int)config["port"];
            var timeout = (int)config["Timeout"];                    
            var device = config["Device"] as string;

            var client = new DicomClient();

            client.NegotiateAsyncOps();

            var presentationContexts = new List<DicomPresentationContext>();
            // Verification is added before the switch, so a missing or unrecognised device still
            // proposes this one context and the run becomes a bare connectivity check.
            presentationContexts.Add(new DicomPresentationContext(255,DicomUID.Verification)); // Always using verification
            // Each modality case adds 5 contexts, for 6 in total; for example, "ct" proposes
            // Verification, CT storage, three study-root query/retrieve models and secondary
            // capture.
            switch (device)
            {
                case "mrt":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.MRImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
                case "ct":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.CTImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
                case "ul":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.UltrasoundImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
                case "xray":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.XRayAngiographicImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
                case "pet":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.EnhancedPETImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
                // This case proposes 12 extra contexts: four storage classes, the worklist FIND,
                // and both the patient-root and study-root query/retrieve models.
                case "pacs":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.UltrasoundImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.CTImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.MRImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.XRayAngiographicImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.ModalityWorklistInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.PatientRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.PatientRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.PatientRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
                // This case proposes 8 extra contexts, with the worklist FIND but no patient-root
                // models and no study-root FIND.
                case "wrk":
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.UltrasoundImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.CTImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.MRImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.XRayAngiographicImageStorage));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.ModalityWorklistInformationModelFIND));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelGET));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.StudyRootQueryRetrieveInformationModelMOVE));
                    presentationContexts.Add(new DicomPresentationContext(255, DicomUID.SecondaryCaptureImageStorage));
                    break;
            }

            // Each context offers explicit VR little endian first and implicit VR little endian
            // second, and both are added to every context in the list.
            foreach (var presentationContext in presentationContexts)
            {
                presentationContext.AddTransferSyntax(DicomTransferSyntax.ExplicitVRLittleEndian);
                presentationContext.AddTransferSyntax(DicomTransferSyntax.ImplicitVRLittleEndian);
            }
            

            try
            {
                // The contexts are assigned before Send so that they are proposed when the
                // association is negotiated.
                client.AdditionalPresentationContexts = presentationContexts;
                // The third argument, false, opens the connection without TLS.
                client.Send(host, port, false, callingAE, calledAE);
                client.Release(10000);
                // The status is "OK" even if some contexts were rejected, because per-context
                // outcomes are carried only in the result entries added below.
                prtg = new Prtg("OK");

                // After negotiation, each proposed context carries the server's answer in Result,
                // so this loop yields one entry per proposed context; for example, "ct" gives 6.
                foreach (var presentationContext in client.AdditionalPresentationContexts)
                {
                    // The entry is named after the abstract syntax, and its value is the result
                    // enum cast to int, with the lookup name passed so the number can be shown as
                    // text.
                    prtg.Results.Add(new Result(presentationContext.AbstractSyntax.Name.ToString(), (int)presentationContext.Result)
                    {
                        Unit = UnitType.Custom,
                        ValueLookup = "prtg.ehealth.ContextResult"
                    });
                }

                // When the wait returns false, the thrown TimeoutException is caught below, so the
                // OK report already built is discarded and only the timeout message is printed.
                if (!client.WaitForAssociation(timeout*1000))
                    throw new TimeoutException();

                Console.WriteLine(prtg);
            }
            catch (DicomNetworkException e)
            {
                // This clause comes before the DicomException clause because DicomNetworkException
                // derives from DicomException, so the network-specific prefix is used for network
                // failures.
                prtg = new Prtg("DicomNetwork error " + e.Message, true);
                Console.WriteLine(prtg);
            }
            catch (DicomException e)
            {
                prtg = new Prtg("Dicom error " + e.Message, true);
                Console.WriteLine(prtg);
            }
            catch (TimeoutException e)
            {
                // TimeoutException derives from SystemException, so this clause has to come before
                // the last one to keep its own prefix.
                prtg = new Prtg("Timeout " + e.Message, true);
                Console.WriteLine(prtg);
            }
            catch (SystemException e)
            {
                // Any other SystemException that reaches this point, from parsing the values
                // through sending, is reported with the same "error " prefix used for argument
                // failures.
                prtg = new Prtg("error " + e.Message, true);
                Console.WriteLine(prtg);
            }
        }
    }
}
