using System.Runtime.InteropServices;

[assembly: ComVisible(false)]
[assembly: Guid("c275ea10-c375-4cd3-9d34-e3ff2adb73af")]
