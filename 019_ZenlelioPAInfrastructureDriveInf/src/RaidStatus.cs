/*
 * Holds a RAID status text and the numbers of missing drives, both set only through the
 * constructor.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.Infrastructure.DriveInfo
{
    public class RaidStatus
    {
        public RaidStatus(string status, List<int> missingDrives)
        {
            Status = status;
            // The caller's list is stored by reference, so later changes to it show here.
            MissingDrives = missingDrives;
        }
        
        public string Status { get; private set;}
        public List<int> MissingDrives { get; private set;}
    }
}
