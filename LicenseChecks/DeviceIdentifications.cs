/*
 * Looks up the serial number of the physical disk that holds a given drive letter by walking WMI
 * associations from each disk drive to its partitions, and from each partition to its logical
 * disks. When a logical disk's name starts with the requested letter, the disk's
 * Win32_PhysicalMedia entry supplies the SerialNumber. Any exception yields an empty string, the
 * same result as no match.
 */
#region Using directives

using System;
using System.Management;

#endregion

namespace LicenseChecks
{
	class HardDrive
	{
		private string model   = null; 
		private string type    = null; 
		private string serialNo = null;
		
		public string Model {
			set { model = value; }
			get { return model; }
		}
		
		public string Type {
			set { type = value; }
			get { return type; }
		}
		
		public string SerialNo {
			set { serialNo = value; }
			get { return serialNo; }
		}
	}
		
	public class DeviceIdentifications
	{
		private static string GetIdByDrive(char driveletter)
		{
		    // Stays empty if no logical disk matches the letter or the matching media has no
		    // serial number.
		    string serial = "";
		    try {
			ManagementObjectSearcher oDiskSearcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");
			ManagementObjectCollection oDisks = oDiskSearcher.Get();
			
			foreach (ManagementObject oDisk in oDisks) {
			    // Partitions of the current disk, found through the Win32_DiskDriveToDiskPartition
			    // association keyed by the disk's DeviceID.
			    ManagementObjectSearcher oPartitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" +
			    										oDisk["DeviceID"] +
			    										"'} WHERE AssocClass = Win32_DiskDriveToDiskPartition"
			    	);
			    ManagementObjectCollection oPartitions = oPartitionSearcher.Get();
			    
			    foreach (ManagementObject oPartition in oPartitions)  {
			    	ManagementObjectSearcher oDriveSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + 
			    								 oPartition["DeviceID"] +
			    								 "'} WHERE AssocClass = Win32_LogicalDiskToPartition"
			    		);
			    	ManagementObjectCollection oDrives = oDriveSearcher.Get();
			    	
			    	foreach (ManagementObject oDrive in oDrives) {
			    	    if (oDrive["Name"] != null) {
			    	        // Logical disk names look like "C:", so only the first character is
			    	        // compared, case-sensitively: 'c' does not match "C:".
			    	        if(oDrive["Name"].ToString()[0] == driveletter) {
			    	            ManagementObject oMedia = new ManagementObject("Win32_PhysicalMedia.Tag='" + oDisk["DeviceID"] + "'");
			    	            if (oMedia["SerialNumber"] != null)	{
			    	            	serial = oMedia["SerialNumber"].ToString();
			    	            }
			    	            	
		    	        		oMedia.Dispose();
			    	            // This break leaves only the logical-disk loop; the partition and
			    	            // disk loops keep running, so a later match would overwrite
			    	            // serial.
			    	            break;
			    	        }
			    	    }
			    	}// driveObject
			    	
			    	oDrives.Dispose();
			    	oDriveSearcher.Dispose();
			    }// partition
			    
			    oPartitions.Dispose();
			    oPartitionSearcher.Dispose();
			}// disk
			
			oDisks.Dispose();
			oDiskSearcher.Dispose();
		    }
		    catch(Exception ) {
		    	serial = "";
		    }
		    
		    return serial;
		}
		
		public static string GetHardriveId(char drive) {
			return GetIdByDrive(drive);
		}
	}
}
