/*
 * Reports the state of a RAID5 array and which drive slots are not online, using whichever of
 * three local tools is present when the object is built. The constructor checks three executables
 * at fixed paths. ScanRaidStatus then prefers the StorCli JSON output, then the MegaCli text
 * output, and finally the HTTP API on localhost. Each path starts with a set of slots presumed
 * failed, removes every slot reported online, and returns a RaidStatus built from the state name
 * and the remaining slots. In the two CLI paths, errors from starting the tool or parsing its
 * output are rethrown as plain Exceptions that wrap the original.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace Zenlelio.PA.Infrastructure.DriveInfo {

    /// <summary>
    /// The availability flags are fixed at construction, so a tool installed later is not seen
    /// until a new instance is created.
    /// </summary>
    public class DriveInfo {

        private const string StorCliPath   = "C:\\Program Files (x86)\\MegaRAID Storage Manager\\StorCli64.exe";
        /// <summary>
        /// The trailing J makes the tool print JSON, which ParseStorCli deserializes; only
        /// controller 0 is queried.
        /// </summary>
        private const string StorCliArgs   = "/c0 show J";

        private const string MegaCliPath   = "C:\\Program Files (x86)\\MegaRAID Storage Manager\\MegaCli64.exe";
        /// <summary>
        /// Produces plain text listing each logical drive followed by its physical drives, which
        /// ParseMegaCli reads line by line as a state machine.
        /// </summary>
        private const string MegaCliArgs   = "-ldpdinfo -aAll";

        private const string LSAPath = "C:\\Program Files (x86)\\LSI\\LSIStorageAuthority\\bin\\LSA.exe";

        private bool hasMegaCli;
        private bool hasStorCli;
        private bool hasLSA;

        /// <summary>
        /// Base address of the local HTTP service that GetDataFromLSA queries; every request path
        /// is relative to it.
        /// </summary>
        private const string Url = "http://localhost:2463";
        /// <summary>
        /// Maps StorCli's short state codes and the HTTP API's upper-case states to the display
        /// names used in warningStates. A state missing from this table makes the indexer throw
        /// KeyNotFoundException. MegaCli states are used verbatim and never pass through this
        /// table.
        /// </summary>
        private Dictionary<string, string> raidStatusConverter = new Dictionary<string, string>
                                                                 {
                                                                     { "Rec"                 , "Recovery"            },
                                                                     { "OfLn"                , "Offline"             },
                                                                     { "Pdgd"                , "Partially Degraded"  },
                                                                     { "Dgrd"                , "Degraded"            },
                                                                    
                                                                     { "Optl"                , "Optimal"             },
                                                                     { "OFFLINE"             , "Offline"             },
                                                                     { "PARTIALLY DEGRADED"  , "Partially Degraded"  },
                                                                     { "DEGRADED"            , "Degraded"            },
                                                                     { "OPTIMAL"             , "Optimal"             },
                                                                     { "Unknown"             , "Unknown"             }
                                                                 };

        /// <summary>
        /// Returned as the status when no RAID5 virtual drive is found; it also has an entry in
        /// raidStatusConverter, so looking it up maps it to itself.
        /// </summary>
        private string unknownState = "Unknown";
        
        /// <summary>
        /// Only these statuses trigger the per-slot checks in the CLI paths, so Recovery, Optimal
        /// and Unknown return an empty failed-drive list there.
        /// </summary>
        private string[] warningStates = new[] { "Offline", "Partially Degraded", "Degraded" };
        /// <summary>
        /// Passed through EncryptDecrypt with kn and kp respectively at login time to produce the
        /// username and password sent to the HTTP API.
        /// </summary>
        string n = "ℭℲℾℤℤ";
        string p = "ോൡ൲൷ൺ൲ഢഡഠ";

        /// <summary>
        /// XOR keys paired with n and p; any change must be matched by re-encoding those strings
        /// with the same key.
        /// </summary>
        int kn = 8567;
        int kp = 3347;
        public DriveInfo() {
            SetRaidType();
        }

        /// <summary>
        /// Only file existence is checked; whether a tool actually runs is discovered later, when
        /// RunRaidCli or the HTTP calls fail.
        /// </summary>
        private void SetRaidType() {

            var file = new FileInfo( MegaCliPath );
            hasMegaCli = file.Exists;

            file       = new FileInfo( StorCliPath );
            hasStorCli = file.Exists;

            file       = new FileInfo( LSAPath );
            hasLSA     = file.Exists;
        }

        /// <summary>
        /// StorCli wins over MegaCli, which wins over the HTTP API, even when several are
        /// installed; with none present the call throws.
        /// </summary>
        public RaidStatus ScanRaidStatus() {

            if( hasStorCli ) {
                return ParseStorCli();
            } else if( hasMegaCli ) {
                return ParseMegaCli();
            } else if (hasLSA ) {
                return GetDataFromLSA();
            } else {
                throw new Exception( "RAID CLI executable or LSA not found." );
            }
        }

        /// <summary>
        /// Each virtual drive of TYPE "RAID5" overwrites raidStatus, so the last one in the list
        /// wins. For example, a State of "Dgrd" becomes "Degraded" and triggers the slot scan.
        /// </summary>
        private RaidStatus ParseStorCli() {

            string raidStatus        = unknownState;
            var failedDrives         = new List<int>();

            string cliOut;
            try {
                cliOut = RunRaidCli( StorCliPath, StorCliArgs );
            } catch( Exception e ) {
                throw new Exception( "Problem starting raid CLI executable.", e );
            }

            try {

                // dynamic is needed so the top-level object can be indexed by key without an
                // explicit cast.
                dynamic jsonIn          = JsonConvert.DeserializeObject( cliOut );
                var controllers  = jsonIn["Controllers"];
                // Only the first controller entry is read; any others in the array are ignored.
                var response     = (JObject) controllers.First;
                var responseData = (JObject) response[ "Response Data" ];
                var virtualDrive = (JArray) responseData[ "VD LIST" ];  

                foreach( var vdObj in virtualDrive ) {

                    var vd = (JObject) vdObj;
                    if( ( (string) vd[ "TYPE" ] ).Equals( "RAID5" ) ) {

                        raidStatus = ( (string)vd[ "State" ] );
                        // An unmapped state code throws here and leaves this method as "Problem
                        // parsing RAID status.".
                        raidStatus = raidStatusConverter[ raidStatus ];
                    }
                }

                if( warningStates.Contains( raidStatus ) ) {

                    // All of slots 0–3 are presumed failed, and each online slot is removed. Slots
                    // outside 0–3, or slots listed twice, leave the list unchanged because Remove
                    // on a missing value does nothing.
                    failedDrives = new List<int> { 0, 1, 2, 3 };
                    // Captures the slot after the colon in the "EID:Slt" field; for example "8:3"
                    // gives group 1 = "3", which is slot 3. A field that does not match is
                    // skipped, so its slot stays failed.
                    var regex    = new Regex( "\\d+:(\\d+)" );
                    var drives   = (JArray) responseData[ "PD LIST" ];  

                    foreach( var driveObj in drives ) {

                        var drive      = (JObject) driveObj;
                        var slot       = (string) drive[ "EID:Slt" ];
                        var state      = (string) drive[ "State" ];

                        var match = regex.Match( slot );
                        if( match.Success ) {

                            var slotNo = int.Parse( match.Groups[ 1 ].Value );

                            // Any state other than exactly "Onln" keeps the slot in the failed
                            // list.
                            if( state == "Onln" ) {
                                failedDrives.Remove( slotNo );
                            }
                        }
                    }
                }

            } catch( Exception e ) {
                throw new Exception( "Problem parsing RAID status.", e );
            }

            return new RaidStatus( raidStatus, failedDrives );
        }
            

        /// <summary>
        /// Walks the text output one line at a time, with the state variable naming what the next
        /// wanted line is. It finds a "Virtual Drive:" header, checks that its RAID Level is
        /// Primary-5 and otherwise moves on to the next header, then reads its State and Number Of
        /// Drives. It then reads each "PD:" block's Slot Number and Firmware state. The next
        /// "Virtual Drive:" line ends the scan, so only the first RAID5 drive's disks are examined.
        /// </summary>
        private RaidStatus ParseMegaCli() {

            string raidStatus        = unknownState;
            var failedDrives         = new List<int>();

            string cliOut;
            try {
                cliOut = RunRaidCli( MegaCliPath, MegaCliArgs );
            } catch( Exception e ) {
                throw new Exception( "Problem starting raid CLI executable.", e );
            }

            try {

                const string findVirtualDrive   = "find virtual drive";
                const string findRaidType       = "find raid type";
                const string findRaidStatus     = "find raid status";
                const string findDriveCount     = "find drive count";
                const string findPdDeviceInfo   = "find pd info";
                const string findDriveStatus    = "find drive status";
                const string findDriveFsState   = "find drive FS state";

                string state = findVirtualDrive;

                var raidTypeRegex  = new Regex(       "RAID Level\\s+:\\s+Primary-5" );
                // Captures everything after the colon up to the last non-space character; for
                // example "State : Degraded" gives "Degraded". The match is case-sensitive, so
                // "Firmware state" lines do not match.
                var raidStateRegex = new Regex(       "State\\s+:\\s*(.*\\S)" );
                var driveCountRegex = new Regex(      "Number Of Drives\\s+:\\s+(\\d+)" );
                var slotNumberRegex = new Regex(      "Slot Number:\\s*(\\d+)" );
                var firmwareStateRegex = new Regex(   "Firmware state:\\s*(\\S+)" );

                // -1 means no physical drive is waiting for its firmware state.
                int slotNumber = -1;

                using( var reader = new StringReader( cliOut ) ) {

                    string line;
                    while( ( line = reader.ReadLine() ) != null ) {

                        if( state.Equals( findVirtualDrive ) ) {

                            if( line.StartsWith( "Virtual Drive:" ) ) {
                                state = findRaidType;
                            }

                        } else if( state.Equals( findRaidType ) ) {

                            if( line.StartsWith( "RAID Level" ) ) {

                                if( raidTypeRegex.Match( line ).Success ) {
                                    state = findRaidStatus;
                                } else {
                                    state = findVirtualDrive;
                                }
                            }

                        } else if( state.Equals( findRaidStatus ) ) {

                            Match match = raidStateRegex.Match( line );
                            if( match.Success ) {

                                raidStatus = match.Groups[ 1 ].Value;

                                // The break exits the whole read loop, so a non-warning status
                                // returns at once with an empty failed-drive list.
                                if( !warningStates.Contains( raidStatus ) ) {
                                    break;
                                }

                                state = findDriveCount;
                            }

                        } else if( state.Equals( findDriveCount ) ) {

                            Match match = driveCountRegex.Match( line );
                            if( match.Success ) {

                                // Found count line
                                string countStr = match.Groups[ 1 ].Value;

                                // A count of "4" presumes slots 0–3 failed; any other count
                                // presumes slots 1–3 failed. Online drives are then removed from
                                // that list.
                                if( countStr == "4" ) {
                                    failedDrives = new List<int> { 0, 1, 2, 3 };
                                } else {
                                    failedDrives = new List<int> { 1, 2, 3 };
                                }

                                state = findPdDeviceInfo;
                            }

                        } else if( state.Equals( findPdDeviceInfo ) ) {

                            if( line.StartsWith( "PD:" ) ) {

                                state = findDriveStatus;

                            } else if( line.StartsWith("Virtual Drive:")) {

                                // Stops at the next virtual drive so its disks are not counted
                                // against this array.
                                break;
                            }

                        } else if( state.Equals( findDriveStatus ) ) {

                            // A blank line before any Slot Number line closes the current PD
                            // block, and the parser waits for the next "PD:".
                            if( line.Equals( "" ) ) {

                                state = findPdDeviceInfo;

                            } else if( line.StartsWith( "Virtual Drive:" ) ) {

                                break;

                            } else {

                                var match = slotNumberRegex.Match( line );
                                if( match.Success ) {

                                    slotNumber = int.Parse( match.Groups[ 1 ].Value );
                                    state = findDriveFsState;
                                }
                            }

                        } else if( state.Equals( findDriveFsState ) ) {

                            if( line.StartsWith( "Virtual Drive:" ) ) {

                                break;
                            }

                            var match = firmwareStateRegex.Match( line );
                            if( match.Success ) {

                                var fsStatus = match.Groups[ 1 ].Value;
                                // The capture runs up to the first whitespace, so "Firmware state:
                                // Online, Spun Up" gives "Online,". That contains "Online", so the
                                // slot is removed.
                                if( fsStatus.Contains( "Online" ) ) {
                                    failedDrives.Remove( slotNumber );
                                }

                                // Resetting to -1 keeps a later firmware line from acting on this
                                // slot again.
                                slotNumber = -1;
                                state    = findPdDeviceInfo;
                            }
                        }
                    }
                }

            } catch( Exception e ) {
                throw new Exception( "Problem parsing RAID status.", e );
            }

            return new RaidStatus( raidStatus, failedDrives );
        }

        /// <summary>
        /// Starts the tool without a shell or window and returns everything it wrote to standard
        /// output. Any exception from Start reaches the caller, which wraps it.
        /// </summary>
        private string RunRaidCli( string fileName, string arguments ) {

            var process           = new Process();
            process.StartInfo     = new ProcessStartInfo();
            process.StartInfo.FileName              = fileName;
            process.StartInfo.Arguments             = arguments;
            process.StartInfo.UseShellExecute       = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow        = true;

            process.Start();
            // Returns after the process exits or after 5 seconds; the result is ignored, and
            // ReadToEnd still waits until the output stream closes.
            process.WaitForExit( 5000 );
            var output = process.StandardOutput.ReadToEnd();
            process.Close();

            return output;
        }

        /// <summary>
        /// Lists servers, logs in to the first one that accepts the credentials, then reads the
        /// virtual drives and physical devices of controller 0 through the same client. Every call
        /// blocks on .Result. Failures while listing servers or logging in throw; failed drive or
        /// device queries leave their defaults in place.
        /// </summary>
        private RaidStatus GetDataFromLSA() {
            
            string raidStatus        = unknownState;
            // Unlike the CLI paths, all four slots start as failed whatever the status, so if the
            // device query fails every slot is reported failed.
            var failedDrives         = new List<int> { 0, 1, 2, 3 };

            string serverId = "";

            var client          = new HttpClient();
            client.BaseAddress  = new Uri( Url );
            client.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( "application/json" ) );

            HttpResponseMessage response = client.GetAsync( "/lsi/storage/mr/api/1.0/servers" ).Result;

            if( response.IsSuccessStatusCode ) {

                string serversStr = response.Content.ReadAsStringAsync().Result;

                dynamic servers = JsonConvert.DeserializeObject( serversStr );
                // The response must expose count and values; a null body or a count of 0 throws
                // "No servers returned.".
                if( servers != null && servers.count > 0 ) {

                    foreach( var server in servers.values ) {

                        string displayId = server.properties.displayId.ToString();

                        // These locals hide the fields of the same names; the fields are passed
                        // explicitly through this.
                        string n  = EncryptDecrypt( this.n, kn );
                        string p  = EncryptDecrypt( this.p, kp );

                        // login
                        var content   = new StringContent(
                                                             "{ "
                                                          +  "\"username\":\"" + n + "\", "
                                                          +  "\"password\":\"" + p + "\", "
                                                          +  "\"authentication\":{ "
                                                                              +  "\"type\":\"DOMAIN\", "
                                                                               +  "\"info\":{ "
                                                                                            +  "\"domainName\":\"exampledomain\"} }, "
                                                          +  "\"isEventMonitoringEnabled\":true}",
                                                         encoding: Encoding.UTF8,
                                                         mediaType: "application/json" );

                        // The loop stops at the first server whose login succeeds. If none
                        // succeeds, serverId stays empty and the method throws "Failed to login to
                        // RAID server.".
                        var loginRes = client.PostAsync( "/LSI/Storage/MR/API/1.0/servers/"
                                                              + displayId + "/login", content ).Result;

                        if( loginRes.IsSuccessStatusCode ) {

                            serverId = displayId;
                            break;
                        }
                    }

                } else {
                    throw new Exception( "No servers returned." );
                }

            } else {
                throw new Exception( "Failed to query servers." );
            }

            if( !String.IsNullOrEmpty( serverId ) ) {

                response = client.GetAsync( "/lsi/storage/mr/api/1.0/servers/"
                                                 + serverId + "/controllers" ).Result;

                if( response.IsSuccessStatusCode ) {
                    
                    string controllersStr = response.Content.ReadAsStringAsync().Result;

                    dynamic controllers = JsonConvert.DeserializeObject( controllersStr );

                    foreach( var controller in controllers.values ) {

                        if( !String.IsNullOrEmpty( controller.properties.health.state.ToString() ) ) {
                            break;
                        }
                    }
                }

                response = client.GetAsync( "/lsi/storage/mr/api/1.0/servers/"
                                                 + serverId + "/controllers/0/virtualDrives" ).Result; // hard coded

                if( response.IsSuccessStatusCode ) {

                    string vdrivesStr = response.Content.ReadAsStringAsync().Result;
                    dynamic vdrives    = JsonConvert.DeserializeObject( vdrivesStr );

                    foreach( var vdrive in vdrives.values) {

                        // Only the first entry of each drive's state array is read. A non-OPTIMAL
                        // status stops the loop, so for OPTIMAL, DEGRADED, OPTIMAL the result is
                        // "DEGRADED".
                        string status = vdrive.properties.state[0].ToString();

                        if( !String.IsNullOrEmpty( status ) ) {

                            raidStatus = status;

                            if( !raidStatus.Equals( "OPTIMAL" )) {
                                break;
                            }

                        }
                    }
                }

                response = client.GetAsync( "/lsi/storage/mr/api/1.0/servers/"
                                                 + serverId + "/controllers/0/physicalDevices" ).Result; // hard coded

                if( response.IsSuccessStatusCode ) {

                    string physicalDevicesStr = response.Content.ReadAsStringAsync().Result;
                    dynamic physicalDevices    = JsonConvert.DeserializeObject( physicalDevicesStr );

                    foreach( var device in physicalDevices.values ) {

                        // A device counts as healthy only if it is both ONLINE and has OPTIMAL
                        // health; either check failing keeps its slot in the failed list.
                        bool checkRaid = device.properties.state.ToString() == "ONLINE"
                                         && device.properties.health.state.ToString() == "OPTIMAL";
                        if( checkRaid ) {

                            string slotId = device.properties.slot.ToString();
                            // A slot value that is not numeric makes int.Parse throw
                            // FormatException, which is not wrapped here.
                            failedDrives.Remove( int.Parse( slotId ) );
                        }
                    }
                }

            } else {
                throw new Exception( "Failed to login to RAID server." );
            }

            client.Dispose();

            // Converts, for example, "DEGRADED" to "Degraded"; when no drive reported a status,
            // "Unknown" maps to itself, and an unlisted status throws KeyNotFoundException.
            raidStatus = raidStatusConverter[raidStatus];

            return new RaidStatus( raidStatus, failedDrives );
        }

        /// <summary>
        /// XORs each UTF-16 code unit with key and casts the result back to char, so applying the
        /// same key twice returns the original text; the same method therefore serves both
        /// directions. An empty input gives an empty string.
        /// </summary>
        string EncryptDecrypt(string plainText, int key) {
            var encryptedText = new StringBuilder( plainText );
            var sb = new StringBuilder( plainText.Length );
            for( int i = 0; i < plainText.Length; i++ ) {
                char letter = encryptedText[ i ];
                letter      = ( char ) ( letter ^ key );
                sb.Append( letter );
            }

            return sb.ToString();
        }
    }
}
