/*
 * Installs, uninstalls, checks, starts and stops the Windows service named by ServiceName. Install
 * runs AssemblyInstaller on ServiceName.exe in ServiceFilePath. UnInstall stops the service first
 * and finds the executable through the ImagePath registry value instead. Failures are printed to
 * the console, stored in LastException and reported as false or null instead of being thrown. All
 * settings are static and shared by every caller, so ServiceName must be set before any call.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
namespace CydaTro {
    public class ServicesHelp {
        public static string ServiceName { get; set; } = "HardwareService";
        public static string ServiceFilePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Set only on failure. UnInstall is the only method that clears it first, so other methods
        /// can leave an older exception in place after they succeed.
        /// </summary>
        public static Exception LastException { get; private set; }

        public static bool Install() {

            try {
                using( AssemblyInstaller installer = new AssemblyInstaller() ) {
                    installer.UseNewContext = true;
                    installer.Path = Path.Combine(ServiceFilePath, ServiceName+".exe");
                    // A fresh state table for this install only. It is not kept after the call.
                    IDictionary savedState = new Hashtable();
                    installer.Install(savedState);
                }
                return true;
            } catch( Exception e ) {
                Console.WriteLine(e.Message);

                LastException = e;
                return false;
            }
        }

        //获取服务文件的文件夹路径
        //这里没有考虑服务名称存在空格的情况
        public static string GetServiceFilePath() {
            string key = @"SYSTEM\CurrentControlSet\Services\"+ServiceName;
            using( RegistryKey reg = Registry.LocalMachine.OpenSubKey(key) ) {
                string path = reg.GetValue("ImagePath").ToString();
                // Only the quote characters are removed before the path is parsed, and the folder
                // of the executable is returned.
                FileInfo fileInfo = new FileInfo(path.Replace("\"", string.Empty));
                return fileInfo.Directory.ToString();
            }
        }

        //卸载服务
        public static bool UnInstall() {
            try {
                LastException = null;
                ServiceController service = GetService();
                // GetService gives null both when the service is absent and when it fails. Because
                // LastException was cleared above, the first case returns true and the second
                // returns false.
                if( service==null ) return LastException==null;

                //先停止服务
                if( service.Status!=ServiceControllerStatus.Stopped&&service.Status!=ServiceControllerStatus.StopPending ) {
                    // Stop only sends the request. The code goes on to uninstall without waiting
                    // for the Stopped state.
                    service.Stop();
                }

                //这里没有考虑到读取到的服务文件夹可能为空的问题
                string path = GetServiceFilePath();

                using( AssemblyInstaller installer = new AssemblyInstaller() ) {
                    installer.UseNewContext = true;
                    installer.Path = Path.Combine(path, ServiceName+".exe");
                    // No saved state is passed to the uninstall.
                    installer.Uninstall(null);
                }
                return true;
            } catch( Exception e ) {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }

        // 服务是否已安装
        public static bool IsInstall() {
            try {
                if( GetService()!=null ) {
                    return true;
                }
                return false;
            } catch( Exception e ) {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }

        public static ServiceController GetService() {
            try {
                ServiceController[] services = ServiceController.GetServices();
                foreach( ServiceController sc in services ) {
                    // The name comparison ignores case, so any capitalisation of ServiceName finds
                    // the service.
                    if( sc.ServiceName.ToLower()==ServiceName.ToLower() ) {
                        return sc;
                    }
                }
                return null;
            } catch( Exception e ) {
                Console.WriteLine(e.Message);
                LastException = e;
                return null;
            }
        }

        //开始服务 
        public static bool Start() {
            try {
                using( ServiceController serviceController = new ServiceController(ServiceName) ) {
                    // A service that is already running or starting counts as success without
                    // calling Start.
                    if( serviceController.Status==ServiceControllerStatus.StartPending||serviceController.Status==ServiceControllerStatus.Running ) {
                        return true;
                    }
                    // Start only sends the request and does not wait for the Running state. A
                    // service name that does not exist throws when Status is read, and this method
                    // then returns false.
                    serviceController.Start();
                }
                return true;
            } catch( Exception e ) {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }

        //停止服务
        public static bool Stop() {
            try {
                using( ServiceController serviceController = new ServiceController(ServiceName) ) {
                    // Mirrors Start: a stopped or stopping service counts as success without
                    // sending another stop request.
                    if( serviceController.Status==ServiceControllerStatus.Stopped||serviceController.Status==ServiceControllerStatus.StopPending ) {
                        return true;
                    }
                    serviceController.Stop();
                }
                return true;
            } catch( Exception e ) {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }
    }
}
