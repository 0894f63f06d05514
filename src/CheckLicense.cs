/*
 * Handles an HTTP request that checks a user's license. It reads username, companyname and
 * producttype, loads a native DLL from the site's Bin folder and looks up its check and free
 * functions. The two names are copied into unmanaged UTF-16 buffers for the call, and the returned
 * text is written back as plain text. A short error message is written instead when a name is
 * empty or the DLL or a function cannot be found.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Runtime.InteropServices;

namespace SeldeRio
{
    public class CheckLicense : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            request.ContentEncoding = Encoding.UTF8;
            response.ContentType = "text/plain";
            string userName = request["username"];
            string companyName = request["companyname"];
            // A missing producttype converts to 0, which matches CALNONO_PRODUCT_TYPE_ERROR.
            // Non-numeric text throws before any validation runs.
            Int32 productType = Convert.ToInt32(request["producttype"]);
            string result = null;
            // Both names are required, and an empty or missing one ends the request before any
            // native code is loaded.
            if (userName == null || userName == "" || companyName == null || companyName == "")
            {
                response.Write("null para input.");
                return;
            }


            // MapPath("./") resolves against the requested URL's folder, so the DLL must sit in a
            // Bin folder beside the handler's address.
            string dllPath = request.MapPath("./") + "Bin\\CalnonoLicenseControlDll.dll";
            IntPtr pdll = LoadLibrary(dllPath);
            if (!pdll.Equals(IntPtr.Zero))
            {
                // DllInvoke returns null when an export is missing, so each delegate is checked
                // before use.
                Csharp_CheckUserLicense checkLic = (Csharp_CheckUserLicense)DllInvoke(pdll, "Csharp_CheckUserLicense", typeof(Csharp_CheckUserLicense));
                if (checkLic == null)
                {
                    response.Write("Cannot get checklic proc address.");
                    return;
                }
                FreeMem freeP = (FreeMem)DllInvoke(pdll, "FreeMem", typeof(FreeMem));
                if (freeP == null)
                {
                    response.Write("Cannot get freeMem proc address.");
                    return;
                }

                IntPtr pUserName = mallocIntptr(userName);
                IntPtr pCompanyName = mallocIntptr(companyName);
                IntPtr ret = checkLic(pUserName, pCompanyName, productType);
                // The input buffers are freed right after the call, so the native side must not
                // keep these pointers.
                Marshal.FreeHGlobal(pUserName);
                Marshal.FreeHGlobal(pCompanyName);

                // The text is copied into a managed string before freeP releases the native
                // buffer, and reading it after that call would touch freed memory.
                result = Marshal.PtrToStringAnsi(ret);
                freeP(ret);
                FreeLibrary(pdll);
            }
            else
            {
                response.Write("Cannot load dll.");
                return;
            }

            response.Write(result);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        private delegate IntPtr Csharp_CheckUserLicense(IntPtr userName, IntPtr companyName, int producttype);
        private delegate void FreeMem(IntPtr intPtr);
        [DllImport("kernel32.dll")]
        private extern static IntPtr LoadLibrary(String path);

        [DllImport("kernel32.dll")]
        private extern static IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll")]
        private extern static bool FreeLibrary(IntPtr lib);

        //调用DLL的方法
        private static Delegate DllInvoke(IntPtr hLib, string APIName, Type t)
        {
            // GetProcAddress is only called with a loaded module, and a zero address from it also
            // yields null.
            if (!hLib.Equals(IntPtr.Zero))
            {
                IntPtr api = GetProcAddress(hLib, APIName);
                if (!api.Equals(IntPtr.Zero))
                {
                    return Marshal.GetDelegateForFunctionPointer(api, t);
                }
            }
            return null;
        }

        //分配非托管内存空间
        private static IntPtr mallocIntptr(String strData)
        {
            // The native function receives UTF-16 text, while its result is read back as ANSI.
            byte[] bData = Encoding.Unicode.GetBytes(strData);
            // The two extra bytes hold the UTF-16 null terminator. For example, "ab" encodes to 4
            // bytes, so 6 are allocated and bytes 4 and 5 are set to zero.
            IntPtr pData = Marshal.AllocHGlobal(bData.Length + 2);
            Marshal.Copy(bData, 0, pData, bData.Length);
            Marshal.WriteByte(pData, bData.Length, 0);
            Marshal.WriteByte(pData, bData.Length + 1, 0);
            return pData;
        }

        /// <summary>
        /// The codes are not consecutive, and producttype reaches the native function as a plain
        /// int.
        /// </summary>
        private enum CALNONO_PRODUCT_TYPE
        {
            CALNONO_PRODUCT_TYPE_ERROR = 0,    //错误
            CALNONO_PRODUCT_TYPE_OFFICE = 1,   //Office产品
            CALNONO_PRODUCT_TYPE_WEB = 3,      //Web产品
            CALNONO_PRODUCT_TYPE_PDF = 5,      //PDF产品
            CALNONO_PRODUCT_TYPE_WPS = 6       //WPS产品
        };
    }
}
