/*
 * Runs the firmware and FPGA update step of a wizard page, sending images to a device over
 * Ethernet or USB. Browsing fills tb_filePath with one file or, for the Special_Instruments
 * family, extracts each chosen package archive to a temporary folder kept in selectedFilePaths.
 * Download_Click then either updates from the single file or walks those folders, matches each
 * image to board IDs by its file name and updates every slot that carries the ID.
 * SupportedUpdateFirmware does the transfer and, over Ethernet, waits until the device answers
 * ping again. ExtractHexData turns Intel HEX text, or a bin that decodes to it, into a flat memory
 * image through a static buffer. Results and button states are kept in wizardInfo, and extracted
 * folders are deleted once a package run completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ML;
using Microsoft.Win32;
using MicroChipAPI_DVT;

namespace IOManager.FW_FPGAUpdateWizard;

public partial class UC_WizardProcess : UserControl, IWizardPage, INotifyPropertyChanged
{
	/// <summary>
	/// Backing field for ProgressBar; created in the constructor so the bar exists before any
	/// update runs.
	/// </summary>
	private ProgressBar _progressBar;

	/// <summary>
	/// Folders holding extracted packages for the Special_Instruments family; filled by
	/// btn_browseFile_OnClick, walked by Download_Click and deleted by CleanupExtractedFolders.
	/// </summary>
	private List<string> selectedFilePaths;

	/// <summary>
	/// Decrypted files to delete during cleanup; Download_Click empties it at the start of each
	/// package run.
	/// </summary>
	private List<string> createdDecryptedFiles;

	private bool isSupported;

	/// <summary>
	/// Shared update state: the device, its parameters, the page's button flags and
	/// UpdateSuccessful, which each update step sets and the status label reads.
	/// </summary>
	public WizardInfo wizardInfo { get; set; }

	public event PropertyChangedEventHandler PropertyChanged;

	[AddToLog]
	public UC_WizardProcess()
	{
		_progressBar = new ProgressBar();
		selectedFilePaths = new List<string>();
		createdDecryptedFiles = new List<string>();
		InitializeComponent();
		// Binding to the control itself lets the XAML reach the ProgressBar property.
		DataContext = this;
	}

	/// <summary>
	/// CallerMemberName fills in the caller's name when no argument is given; the ProgressBar
	/// setter passes its name explicitly.
	/// </summary>
	[AddToLog]
	private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
	{
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// Raising PropertyChanged on set lets a binding pick up a replacement bar.
	/// </summary>
	public ProgressBar ProgressBar
	{
		get
		{
			return _progressBar;
		}
		set
		{
			_progressBar = value;
			NotifyPropertyChanged("ProgressBar");
		}
	}

	/// <summary>
	/// Always returns true, whatever state the update is in.
	/// </summary>
	[AddToLog]
	public bool Proceed()
	{
		return true;
	}

	/// <summary>
	/// Sends one image and sets wizardInfo.UpdateSuccessful. Over Ethernet it calls UpdateFirmware
	/// on the open wrapper, waits 30 seconds, then pings ip every 5 seconds for up to 2 minutes;
	/// success means the device answered. Over USB it hands off to FWUpdateHelper, which works from
	/// maintenanceParams rather than firmware or ip, so the caller must have set updateFilePath.
	/// Any other connection type leaves UpdateSuccessful unchanged.
	/// </summary>
	public async Task SupportedUpdateFirmware(CommunicationWrapper wrap, CNXNAPI_CONNECTIONTYPE conType, byte[] firmware, string ip, MaintenanceParams maintenanceParams, ProgressBar progressBar)
	{
		progressBar.ResetProgress();
		if (conType == CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION)
		{
			progressBar.UpdateProgress(20, "Starting Ethernet firmware update...");
			CNXNAPI_STATUS status = wrap.UpdateFirmware(firmware, ip);
			if (status == CNXNAPI_STATUS.CNXNAPI_UNSUPPORTED_FUNCTION)
			{
				// An unsupported function stops at once, with no wait or ping.
				MessageBox.Show("Unsupported Function with Ethernet", "Error", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				wizardInfo.UpdateSuccessful = false;
				progressBar.ResetProgress();
				return;
			}
			if (status == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
			{
				progressBar.UpdateProgress(30, "Firmware uploaded successfully");
				progressBar.UpdateProgress(10, "Waiting for device to finish internal programming...");
				// The device programs itself after the upload; pinging starts only after this
				// fixed pause.
				await Task.Delay(30000);
				bool isPingSuccessful = false;
				int elapsedTime = 0;
				using (Ping ping = new Ping())
				{
					while (elapsedTime < 120000)
					{
						try
						{
							// Send blocks for up to 1 second per try; exceptions, such as an
							// unresolvable address, are swallowed and count as a missed reply.
							if (ping.Send(ip, 1000).Status == IPStatus.Success)
							{
								isPingSuccessful = true;
								break;
							}
						}
						catch
						{
						}
						await Task.Delay(5000);
						elapsedTime += 5000;
						// Maps the wait onto the 50 to 90 band of the bar: after 60000 ms, 50 +
						// (int)(0.5 * 40) = 70; at 120000 ms it reaches 90.
						int percent = 50 + (int)(elapsedTime / 120000.0 * 40.0);
						if (percent > 90)
						{
							percent = 90;
						}
						// The first argument is the difference from ProgressValue, so the bar
						// lands on percent.
						progressBar.UpdateProgress(percent - progressBar.ProgressValue, $"Waiting response from device... {percent}%");
					}
				}
				if (!isPingSuccessful)
				{
					MLMsgBox.Show("Error", "The device reverted to its default IP (" + ip + ") and did not respond to ping within 2 minutes.", MessageBoxButton.OK);
					wizardInfo.UpdateSuccessful = false;
				}
				else
				{
					progressBar.UpdateProgress(100 - progressBar.ProgressValue, "Firmware update completed successfully");
					wizardInfo.UpdateSuccessful = true;
				}
			}
			else
			{
				// Any status other than success or unsupported function ends here without waiting.
				wizardInfo.UpdateSuccessful = false;
				progressBar.UpdateProgress(0, "Firmware update failed");
			}
			// Clears the bar even after the success message.
			progressBar.ResetProgress();
		}
		else if (conType == CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION)
		{
			progressBar.ResetProgress();
			// For USB, success comes straight from the helper's result.
			wizardInfo.UpdateSuccessful = await FWUpdateHelper.UpdateFirmware(maintenanceParams, progressBar);
			progressBar.ResetProgress();
		}
	}

	[AddToLog]
	private async void Download_Click(object sender, RoutedEventArgs e)
	{
		// Special_Instruments: runs every matching file in the extracted packages against each
		// slot holding its board ID, then returns without reaching the single-file path below.
		if (wizardInfo.device.Family == "Special_Instruments")
		{
			createdDecryptedFiles.Clear();
			if (selectedFilePaths == null || selectedFilePaths.Count == 0)
			{
				MessageBox.Show("No valid file paths provided.", "Error", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				return;
			}
			Mouse.OverrideCursor = Cursors.Wait;
			lb_Status.Content = "";
			// Locks browsing, downloading and wizard navigation until the finally block re-enables
			// them.
			btn_browseFile.IsEnabled = bt_Download.IsEnabled = wizardInfo.EnableFinish = wizardInfo.EnableBack = false;
			wizardInfo.IsRunning = true;
			// Each file sets the device's board ID while it runs; the device gets its own back after.
			int deviceBoardID = wizardInfo.device.BoardID;
			try
			{
				ProgressBar.ResetProgress();
				// Copies the known board IDs and adds the device's own, so files for the main
				// board also qualify.
				List<ushort> targetBoardIds = new List<ushort>(BoardIdManager.Instance.BoardIds);
				ushort boardID = (ushort)wizardInfo.device.BoardID;
				if (!targetBoardIds.Contains(boardID))
				{
					targetBoardIds.Add(boardID);
				}
				foreach (string folder in selectedFilePaths)
				{
					// Both formats are collected from every subfolder, bin files first within each
					// folder.
					string[] binFiles = Directory.GetFiles(folder, "*.bin", SearchOption.AllDirectories);
					string[] hexFiles = Directory.GetFiles(folder, "*.hex", SearchOption.AllDirectories);
					string[] firmwareFiles = binFiles.Concat(hexFiles).ToArray();
					foreach (string firmwareFile in firmwareFiles)
					{
						// Files whose names give no number, or a number above 65535, fail to parse
						// and are skipped silently.
						if (ushort.TryParse(ExtractDeviceIdFromPath(firmwareFile), out var deviceIdFromFile))
						{
							if (targetBoardIds.Contains(deviceIdFromFile))
							{
								// One board ID can sit in several slots; each index found is
								// updated with the same file.
								List<int> currentIndices = BoardIdManager.Instance.GetIndicesByBoardId(deviceIdFromFile);
								string ip = string.Empty;
								foreach (int currentIndex in currentIndices)
								{
									wizardInfo.MaintenanceParams.updateFilePath = firmwareFile;
									wizardInfo.device.BoardID = deviceIdFromFile;
									// The FPGA test is case-insensitive here, while
									// ExtractDeviceIdFromPath matches only lowercase _fw and
									// _fpga.
									bool isFPGA = firmwareFile.IndexOf("fpga", StringComparison.OrdinalIgnoreCase) >= 0;
									if (isFPGA)
									{
										// Slot indices 1 to 4 map to lanes 0 to 3; any index other
										// than these and 5 throws KeyNotFoundException, which the
										// outer catch reports.
										Dictionary<int, int> boardToLaneMap = new Dictionary<int, int>
										{
											{ 1, 0 },
											{ 2, 1 },
											{ 3, 2 },
											{ 4, 3 }
										};
										// Index 5 is the main device, at its own address.
										ip = currentIndex == 5 ? wizardInfo.device.EthernetSettings.IP : BoardIdManager.Instance.GetIPByIndex(boardToLaneMap[currentIndex]);
										if (string.IsNullOrWhiteSpace(ip))
										{
											wizardInfo.UpdateSuccessful = false;
											// break leaves the index loop for this file, skipping
											// the status lines below, and the run moves on to the
											// next file.
											break;
										}
										CNXNAPI_CONNECTIONTYPE conType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION;
										CNXNAPI_COMMUNICATIONTYPE commType = ModuleDictionary.SupportedDevices[deviceIdFromFile].commType;
										CommunicationWrapper wrap = new CommunicationWrapper(commType, conType);
										using (System.Timers.Timer timer = new System.Timers.Timer
										{
											Interval = 1000.0,
											Enabled = true
										})
										{
											// Fires on a timer thread every second while the using
											// block runs, adding 6 to the bar each time.
											timer.Elapsed += delegate
											{
												ProgressBar.UpdateProgress(6, "");
											};
											bool isPingSuccessful = false;
											int elapsedTime = 0;
											using (Ping ping = new Ping())
											{
												// Up to 24 tries: a ping of up to 1 second, then a
												// 5-second pause, until 120000 ms have been counted.
												while (elapsedTime < 120000)
												{
													try
													{
														if (ping.Send(ip, 1000).Status == IPStatus.Success)
														{
															isPingSuccessful = true;
															break;
														}
													}
													catch (Exception ex)
													{
														Console.WriteLine("Ping failed: " + ex.Message);
													}
													await Task.Delay(5000);
													elapsedTime += 5000;
												}
											}
											if (!isPingSuccessful)
											{
												wizardInfo.UpdateSuccessful = false;
												lb_Status.Content = "Failed to ping device at " + ip + ".";
												lb_Status.Foreground = Brushes.Red;
												wrap.DestroyInstance();
												// continue moves to the next slot index without the
												// status lines below, so lb_Status keeps this
												// message.
												continue;
											}
											byte[] fwBytes = File.ReadAllBytes(firmwareFile);
											CNXNAPI_DATATRANSFERSTATUS status = CNXNAPI_DATATRANSFERSTATUS.TRANSFER_STATUS_SENDFAILED;
											if (wrap.OpenConnection(ip) != CNXNAPI_STATUS.CNXNAPI_SUCCESS)
											{
												wizardInfo.UpdateSuccessful = false;
												lb_Status.Content = "Failed to connect to device at " + ip + ".";
												lb_Status.Foreground = Brushes.Red;
												wrap.DestroyInstance();
												continue;
											}
											// The FPGA image is sent raw, with no HEX parsing; the
											// result of this one call decides the slot's outcome.
											wizardInfo.UpdateSuccessful = wrap.SendBinaryData(fwBytes, fwBytes.Length, 60, ip, ref status) == CNXNAPI_STATUS.CNXNAPI_SUCCESS;
											ProgressBar.UpdateProgress(50, "");
											wrap.CloseConnection();
											wrap.DestroyInstance();
											ProgressBar.UpdateProgress(100, "");
										}
									}
									else
									{
										// Only the keys of fpgaMapping are tested: indices 1 to 4
										// become 0 to 3 through boardIDtoIndex (for example 3
										// becomes 2), and any other index is passed on unchanged.
										Dictionary<int, int> fpgaMapping = new Dictionary<int, int>();
										fpgaMapping.Add(2, 4);
										fpgaMapping.Add(3, 1);
										fpgaMapping.Add(1, 3);
										fpgaMapping.Add(4, 2);
										Dictionary<int, int> boardIDtoIndex = new Dictionary<int, int>
										{
											{ 1, 0 },
											{ 2, 1 },
											{ 3, 2 },
											{ 4, 3 }
										};
										string slotIP = "";
										int positionIndex = (fpgaMapping.ContainsKey(currentIndex) ? boardIDtoIndex[currentIndex] : currentIndex);
										if (currentIndex == 5)
										{
											slotIP = wizardInfo.device.EthernetSettings.IP;
										}
										else
										{
											slotIP = BoardIdManager.Instance.GetIPByIndex(positionIndex);
										}
										CNXNAPI_CONNECTIONTYPE conType = CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION;
										CNXNAPI_COMMUNICATIONTYPE commType = ModuleDictionary.SupportedDevices[deviceIdFromFile].commType;
										// RTOS micro boards are driven through the legacy micro
										// type, which also selects the HEX-parsed image below.
										if (commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO)
										{
											commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO;
										}
										CommunicationWrapper wrap = new CommunicationWrapper(commType, conType);
										bool isPingSuccessful = false;
										int elapsedTime = 0;
										using (Ping ping = new Ping())
										{
											while (elapsedTime < 120000)
											{
												try
												{
													if (ping.Send(slotIP, 1000).Status == IPStatus.Success)
													{
														isPingSuccessful = true;
														break;
													}
												}
												catch (Exception ex)
												{
													Console.WriteLine("Ping failed: " + ex.Message);
												}
												await Task.Delay(5000);
												elapsedTime += 5000;
											}
										}
										if (!isPingSuccessful)
										{
											wizardInfo.UpdateSuccessful = false;
											lb_Status.Content = "Failed to ping device at " + slotIP + ".";
											lb_Status.Foreground = Brushes.Red;
											wrap.DestroyInstance();
											// Unlike the FPGA branch, a ping failure here leaves
											// the index loop for this file.
											break;
										}
										if (wrap.OpenConnection(slotIP) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
										{
											// Short pause after opening the connection before data
											// is sent.
											await Task.Delay(500);
											byte[] bin;
											if (commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO)
											{
												// Legacy micro boards take a flat memory image;
												// ExtractHexData parses a .hex file or decodes a
												// .bin into HEX first.
												bin = ExtractHexData(firmwareFile, out _);
											}
											else
											{
												bin = File.ReadAllBytes(firmwareFile);
											}
											// Sets wizardInfo.UpdateSuccessful, which the check
											// below reads.
											await SupportedUpdateFirmware(wrap, conType, bin, slotIP, wizardInfo.MaintenanceParams, ProgressBar);
											wrap.CloseConnection();
										}
										else
										{
											wizardInfo.UpdateSuccessful = false;
											MLMsgBox.Show("Error", $"Could not connect to Slot {currentIndex} at {slotIP} for Pattern 1.", MessageBoxButton.OK);
										}
										wrap.DestroyInstance();
									}
									// The label shows only the latest slot; the first failed slot
									// stops the loop for this file, and the next file carries on.
									if (wizardInfo.UpdateSuccessful)
									{
										lb_Status.Content = $"Slot Index: {currentIndex} was successfully updated.";
										lb_Status.Foreground = Brushes.LightGreen;
									}
									else
									{
										lb_Status.Content = $"Failed to update Slot Index: {currentIndex} for {(isFPGA ? "Layer 2" : "Layer 1")} .";
										lb_Status.Foreground = Brushes.Red;
									}
									if (!wizardInfo.UpdateSuccessful)
									{
										break;
									}
								}
							}
						}
					}
				}
				// Cleanup runs only when the loops finish; an exception skips it and leaves the
				// extracted folders on disk.
				if (wizardInfo.device.Family == "Special_Instruments")
				{
					await Task.Delay(1000);
					CleanupExtractedFolders();
				}
			}
			catch (Exception ex)
			{
				MLMsgBox.Show("Error", $"An error occurred: {ex.Message},{ex.InnerException}", MessageBoxButton.OK);
			}
			finally
			{
				// Restores the board ID that each file overwrote during the run.
				wizardInfo.device.BoardID = deviceBoardID;
				Mouse.OverrideCursor = null;
				wizardInfo.IsRunning = false;
				btn_browseFile.IsEnabled = bt_Download.IsEnabled = wizardInfo.EnableFinish = wizardInfo.EnableBack = true;
			}
			return;
		}
		// Single-file path: a missing file returns silently, before any control is disabled.
		if (!File.Exists(tb_filePath.Text))
		{
			return;
		}
		Mouse.OverrideCursor = Cursors.Wait;
		wizardInfo.MaintenanceParams.updateFilePath = tb_filePath.Text;
		lb_Status.Content = "";
		btn_browseFile.IsEnabled = bt_Download.IsEnabled = wizardInfo.EnableFinish = wizardInfo.EnableBack = false;
		wizardInfo.IsRunning = true;
		try
		{
			ProgressBar.ResetProgress();
			// FPGA images go through the device's own api object as raw bytes; the timer adds 6 to
			// the bar every second while the send runs.
			if (wizardInfo.IsFPGA)
			{
				using (System.Timers.Timer timer = new System.Timers.Timer
				{
					Interval = 1000.0,
					Enabled = true
				})
				{
					timer.Elapsed += delegate
					{
						ProgressBar.UpdateProgress(6, "");
					};
					byte[] fwBytes = File.ReadAllBytes(tb_filePath.Text);
					CNXNAPI_DATATRANSFERSTATUS status = CNXNAPI_DATATRANSFERSTATUS.TRANSFER_STATUS_SENDFAILED;
					wizardInfo.device.api.OpenConnection(wizardInfo.device.EthernetSettings.IP);
					wizardInfo.UpdateSuccessful = wizardInfo.device.api.SendBinaryData(fwBytes, fwBytes.Length, 60, wizardInfo.MaintenanceParams.IP, ref status) == CNXNAPI_STATUS.CNXNAPI_SUCCESS;
					ProgressBar.UpdateProgress(50, "");
					wizardInfo.device.api.CloseConnection();
					ProgressBar.UpdateProgress(100, "");
				}
			}
			else
			{
				// The device's type picks the transport; USB then maps both RTOS types to their
				// legacy counterparts.
				CNXNAPI_CONNECTIONTYPE conType = wizardInfo.device is EthernetModel ? CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION : CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION;
				CNXNAPI_COMMUNICATIONTYPE commType = ModuleDictionary.SupportedDevices[wizardInfo.device.BoardID].commType;
				if (conType == CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION)
				{
					if (commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA)
					{
						commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_FPGA;
					}
					else if (commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO)
					{
						commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO;
					}
					CommunicationWrapper wrap = new CommunicationWrapper(commType, conType);
					if (wrap.OpenConnection(wizardInfo.device.ConnectionParam) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
					{
						await Task.Delay(500);
						// Over USB the bootloader must start before SupportedUpdateFirmware; if it
						// does not, the update is marked failed without sending.
						if (wrap.StartBootloader() == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
						{
							// MWTP devices get an extra 10 seconds before data is sent.
							if (wizardInfo.device.Family == "MWTP")
							{
								await Task.Delay(10000);
							}
							await Task.Delay(500);
							byte[] fwBytes = File.ReadAllBytes(tb_filePath.Text);
							await SupportedUpdateFirmware(wrap, conType, fwBytes, wizardInfo.MaintenanceParams.IP, wizardInfo.MaintenanceParams, ProgressBar);
						}
						else
						{
							wizardInfo.UpdateSuccessful = false;
						}
					}
					else
					{
						wizardInfo.UpdateSuccessful = false;
						Mouse.OverrideCursor = null;
						MLMsgBox.Show("Could not connect to device", MessageBoxType.Error);
					}
					// The wrapper is destroyed whether or not the connection opened.
					wrap.DestroyInstance();
				}
				else
				{
					// Over Ethernet only RTOS micro is remapped; an RTOS FPGA type is kept.
					if (commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_MICRO)
					{
						commType = CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO;
					}
					CommunicationWrapper wrap = new CommunicationWrapper(commType, conType);
					if (wrap.OpenConnection(wizardInfo.device.ConnectionParam) == CNXNAPI_STATUS.CNXNAPI_SUCCESS)
					{
						await Task.Delay(500);
						if (wizardInfo.device.Family == "MWTP")
						{
							await Task.Delay(10000);
						}
						await Task.Delay(500);
						byte[] bin;
						// Same image choice as the package path: parsed HEX for legacy micro, raw
						// bytes otherwise.
						if (commType == CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO)
						{
							bin = ExtractHexData(tb_filePath.Text, out _);
						}
						else
						{
							bin = File.ReadAllBytes(tb_filePath.Text);
						}
						await SupportedUpdateFirmware(wrap, conType, bin, wizardInfo.MaintenanceParams.IP, wizardInfo.MaintenanceParams, ProgressBar);
					}
					else
					{
						wizardInfo.UpdateSuccessful = false;
						Mouse.OverrideCursor = null;
						MLMsgBox.Show("Could not connect to device", MessageBoxType.Error);
					}
					wrap.DestroyInstance();
				}
			}
		}
		catch (Exception ex)
		{
			// Any exception counts as failure; the status lines and control re-enabling below run
			// either way.
			MLMsgBox.Show("Error", "An error occurred: " + ex.Message, MessageBoxButton.OK);
			wizardInfo.UpdateSuccessful = false;
		}
		Mouse.OverrideCursor = null;
		if (wizardInfo.UpdateSuccessful)
		{
			// The label names FPGA or firmware from wizardInfo.IsFPGA, not from the path taken.
			lb_Status.Content = (wizardInfo.IsFPGA ? "FPGA " : "Firmware ") + "was successfully updated. Please reboot device.";
			lb_Status.Foreground = Brushes.LightGreen;
		}
		else
		{
			lb_Status.Content = (wizardInfo.IsFPGA ? "FPGA " : "Firmware ") + "failed to update";
			lb_Status.Foreground = Brushes.Red;
		}
		Keyboard.ClearFocus();
		wizardInfo.IsRunning = false;
		btn_browseFile.IsEnabled = bt_Download.IsEnabled = wizardInfo.EnableFinish = wizardInfo.EnableBack = true;
	}

	/// <summary>
	/// Returns the digits just before _fw or, failing that, _fpga in a name that has .bin or .hex
	/// after them: "12_fw_v2.hex" gives "12" and "7_fpga.bin" gives "7". With no match it returns
	/// string.Empty, which the caller's TryParse rejects.
	/// </summary>
	private string ExtractDeviceIdFromPath(string filePath)
	{
		string fileName = Path.GetFileName(filePath);
		Match match = Regex.Match(fileName, "(\\d+)_fw.*\\.(bin|hex)");
		if (match.Success)
		{
			return match.Groups[1].Value;
		}
		match = Regex.Match(fileName, "(\\d+)_fpga.*\\.(bin|hex)");
		if (match.Success)
		{
			return match.Groups[1].Value;
		}
		return string.Empty;
	}

	/// <summary>
	/// Deletes each extracted package folder, retrying up to three times on IOException with a 500
	/// ms pause. The when filter lets the third IOException escape to the outer catch, which
	/// swallows it and also skips the later steps, leaving selectedFilePaths filled.
	/// </summary>
	private void CleanupExtractedFolders()
	{
		try
		{
			foreach (string folderPath in selectedFilePaths)
			{
				if (!Directory.Exists(folderPath))
				{
					continue;
				}
				int retryCount = 0;
				while (retryCount < 3)
				{
					try
					{
						Directory.Delete(folderPath, recursive: true);
						break;
					}
					catch (IOException) when (retryCount < 2)
					{
						retryCount++;
						Thread.Sleep(500);
					}
				}
			}
			// Runs after the deletions, so its folder scan only finds folders that survived.
			CleanupDecryptedFiles();
			selectedFilePaths.Clear();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Deletes the recorded decrypted files, then any *_dec.bin or *_decrypted.hex left in the
	/// package folders; each failed delete is ignored so the rest still go.
	/// </summary>
	private void CleanupDecryptedFiles()
	{
		try
		{
			foreach (string decryptedFile in createdDecryptedFiles)
			{
				if (File.Exists(decryptedFile))
				{
					try
					{
						File.Delete(decryptedFile);
					}
					catch (Exception)
					{
					}
				}
			}
			foreach (string folder in selectedFilePaths)
			{
				if (!Directory.Exists(folder))
				{
					continue;
				}
				string[] decryptedFiles = Directory.GetFiles(folder, "*_dec.bin", SearchOption.AllDirectories).Concat(Directory.GetFiles(folder, "*_decrypted.hex", SearchOption.AllDirectories)).ToArray();
				foreach (string file in decryptedFiles)
				{
					if (File.Exists(file))
					{
						try
						{
							File.Delete(file);
						}
						catch (Exception)
						{
						}
					}
				}
			}
			createdDecryptedFiles.Clear();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Special_Instruments: each chosen .PCKG is copied as a .zip into the application data folder,
	/// extracted to a folder named after it and recorded; the zip copy is deleted in every case.
	/// </summary>
	private void btn_browseFile_OnClick(object sender, RoutedEventArgs e)
	{
		if (wizardInfo.device.Family == "Special_Instruments")
		{
			OpenFileDialog dlg = new OpenFileDialog
			{
				Filter = "Package files (*.PCKG)|*.PCKG",
				Multiselect = true
			};
			if (dlg.ShowDialog() == true)
			{
				selectedFilePaths.Clear();
				// Packages with the same file name share one extract folder, and an existing one
				// is replaced.
				string tempExtractRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MyApp", "TempPackages");
				Directory.CreateDirectory(tempExtractRoot);
				foreach (string file in dlg.FileNames)
				{
					string zipPath = Path.Combine(tempExtractRoot, Path.GetFileNameWithoutExtension(file) + ".zip");
					string extractPath = Path.Combine(tempExtractRoot, Path.GetFileNameWithoutExtension(file));
					try
					{
						File.Copy(file, zipPath, overwrite: true);
						if (Directory.Exists(extractPath))
						{
							Directory.Delete(extractPath, recursive: true);
						}
						System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, extractPath);
						selectedFilePaths.Add(extractPath);
					}
					catch (Exception ex)
					{
						// A package that fails is reported and left out, so the count below
						// reflects only extracted packages.
						MLMsgBox.Show("Error", "An error occurred while processing " + Path.GetFileName(file) + ": " + ex.Message, MessageBoxButton.OK);
					}
					finally
					{
						if (File.Exists(zipPath))
						{
							File.Delete(zipPath);
						}
					}
				}
				tb_filePath.Text = $"Selected {selectedFilePaths.Count} package(s) for processing.";
			}
			return;
		}
		// Other families pick a single file, .bin for FPGA updates and .hex otherwise; FileName is
		// copied whether or not the dialog was confirmed.
		OpenFileDialog openFileDialog = new OpenFileDialog
		{
			Filter = (wizardInfo.IsFPGA ? "Binary files (*.bin)|*.bin" : "HEX files (*.hex)|*.hex")
		};
		openFileDialog.ShowDialog();
		tb_filePath.Text = openFileDialog.FileName;
	}

	/// <summary>
	/// Writes the decoded bytes of inputFile to outputFile and returns false on any exception,
	/// including one from reading or writing.
	/// </summary>
	public bool DecryptHexFile(string inputFile, string outputFile)
	{
		try
		{
			byte[] data = File.ReadAllBytes(inputFile);
			byte[] decrypted = new byte[data.Length];
			int keyLength = key.Length;
			for (int i = 0; i < data.Length; i++)
			{
				byte encryptedByte = data[i];
				byte keyByte = key[i % keyLength];
				// ~a ^ ~b equals a ^ b, so this is an XOR with the key repeated over the data;
				// byte 7 with a 5-byte key uses key[2].
				decrypted[i] = (byte)(~encryptedByte ^ ~keyByte);
			}
			File.WriteAllBytes(outputFile, decrypted);
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Shared by DecryptHexFile, DecryptBinFile and DecryptBinFileToString; its length sets the
	/// repeat period.
	/// </summary>
	private static readonly byte[] key = new byte[5] { 0, 0, 0, 0, 0 };

	// 2 MB: the program flash that the extended address limit 0x1D1F (7455) admits.
	private static byte[] GlobData = new byte[2097152];

	/// <summary>
	/// One past the highest address written by the last parse; static like GlobData, so two parses
	/// must not run at once.
	/// </summary>
	private static uint FileLen = 0u;

	/// <summary>
	/// Returns a flat image for .hex or .bin, comparing the extension case-insensitively. A .bin is
	/// decoded to HEX text, written beside the source as &lt;name&gt;_decrypted.hex and parsed from
	/// there; any other extension throws.
	/// </summary>
	public static byte[] ExtractHexData(string GlobFileInPath, out uint fileLen)
	{
		string extension = Path.GetExtension(GlobFileInPath).ToLower();
		if (extension == ".hex")
		{
			return ParseHexFile(GlobFileInPath, out fileLen);
		}
		if (extension == ".bin")
		{
			byte[] decryptedData = DecryptBinFile(GlobFileInPath);
			string decryptedFilePath = Path.Combine(Path.GetDirectoryName(GlobFileInPath), Path.GetFileNameWithoutExtension(GlobFileInPath) + "_decrypted.hex");
			File.WriteAllBytes(decryptedFilePath, decryptedData);
			return ParseHexFile(decryptedFilePath, out fileLen);
		}
		throw new Exception("❌ Unsupported firmware file format");
	}

	/// <summary>
	/// Parses Intel HEX records into GlobData until a type 1 record: type 4 sets the upper address,
	/// type 0 writes data, and other types are read and ignored. The result runs from offset 0 to
	/// the highest byte written, with gaps left zero; records of 16 bytes at 0x0000 and 8 bytes at
	/// 0x0100 give a 0x108-byte image.
	/// </summary>
	private static byte[] ParseHexFile(string hexFilePath, out uint fileLen)
	{
		byte Len = 0;
		byte type = 0;
		uint Adr = 0u;
		uint NewAdr = 0u;
		uint tadr = 0u;
		uint fullAdr = 0u;
		// Both statics are reset first, since each parse reuses them.
		Array.Clear(GlobData, 0, GlobData.Length);
		FileLen = 0u;
		using (StreamReader file = new StreamReader(hexFilePath))
		{
			do
			{
				byte[] Data = new byte[256];
				GetLineStructure(file.ReadLine(), ref Len, ref Adr, ref type, ref NewAdr, Data);
				if (type == 4)
				{
					// A segment above the limit, or segment 0, clears the base, so its data is
					// skipped rather than written over the previous segment's.
					if (NewAdr <= 0x1D1F)
					{
						tadr = NewAdr << 16;
					}
					else
					{
						tadr = 0u;
					}
					NewAdr = 0u;
				}
				// Data before any type 4 record, or under a cleared base, is dropped.
				if (type == 0 && tadr > 0)
				{
					fullAdr = tadr | Adr;
					// Keeps the low 24 bits: base 0x1D00 with offset 0x0010 gives 0x1D000010,
					// masked to 0x000010.
					fullAdr &= 0xFFFFFFu;
					if (fullAdr + Len > FileLen)
					{
						FileLen = fullAdr + Len;
					}
					for (int j = 0; j < Len; j++)
					{
						GlobData[fullAdr + j] = Data[j];
					}
				}
			}
			while (type != 1);
		}
		byte[] retData = new byte[FileLen];
		Array.Copy(GlobData, retData, FileLen);
		fileLen = FileLen;
		return retData;
	}

	/// <summary>
	/// Splits one record line by fixed positions after the leading colon: characters 1-2 are the
	/// length, 3-6 the offset, 7-8 the type, and data starts at 9. For ":10010000…", Len is 16, Adr
	/// 0x0100 and type 0.
	/// </summary>
	private static void GetLineStructure(string str, ref byte Len, ref uint Adr, ref byte type, ref uint NewAdr, byte[] DataAr)
	{
		Len = Hex2Byte(new string(new char[2] { str[1], str[2] }));
		Adr = Hex2Uint32(new string(new char[4] { str[3], str[4], str[5], str[6] }));
		type = Hex2Byte(new string(new char[2] { str[7], str[8] }));
		NewAdr = 0u;
		if (type == 4)
		{
			// Type 4 carries the upper 16 address bits in its first two data bytes.
			NewAdr = Hex2Uint32(new string(new char[4] { str[9], str[10], str[11], str[12] }));
		}
		if (type == 0)
		{
			char[] byteStr = new char[2];
			// Each byte takes two hex characters; DataAr holds 256, enough for the largest
			// one-byte length.
			for (int i = 0; i < Len; i++)
			{
				byteStr[0] = str[9 + i * 2];
				byteStr[1] = str[9 + i * 2 + 1];
				DataAr[i] = Hex2Byte(new string(byteStr));
			}
		}
	}

	/// <summary>
	/// Reads the whole file, even while it is open elsewhere, and decodes it with the key as
	/// DecryptHexFile does, without writing anything.
	/// </summary>
	public static byte[] DecryptBinFile(string filePath)
	{
		byte[] encryptedData;
		using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			encryptedData = new byte[fs.Length];
			fs.Read(encryptedData, 0, encryptedData.Length);
		}
		byte[] decryptedData = new byte[encryptedData.Length];
		for (int i = 0; i < encryptedData.Length; i++)
		{
			byte keyByte = key[i % key.Length];
			decryptedData[i] = (byte)(~encryptedData[i] ^ ~keyByte);
		}
		return decryptedData;
	}

	/// <summary>
	/// Same decoding, returned as UTF-8 text.
	/// </summary>
	public static string DecryptBinFileToString(string filePath)
	{
		byte[] encryptedData;
		using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			encryptedData = new byte[fs.Length];
			fs.Read(encryptedData, 0, encryptedData.Length);
		}
		byte[] decryptedData = new byte[encryptedData.Length];
		for (int i = 0; i < encryptedData.Length; i++)
		{
			byte keyByte = key[i % key.Length];
			decryptedData[i] = (byte)(~encryptedData[i] ^ ~keyByte);
		}
		return Encoding.UTF8.GetString(decryptedData);
	}

	/// <summary>
	/// Convert with base 16 throws FormatException on non-hex characters, which ends the parse.
	/// </summary>
	private static byte Hex2Byte(string hex)
	{
		return Convert.ToByte(hex, 16);
	}

	private static uint Hex2Uint32(string hex)
	{
		return Convert.ToUInt32(hex, 16);
	}
}
