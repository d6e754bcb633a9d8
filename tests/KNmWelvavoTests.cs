using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmWelvavoBD.Tests
{
    public class KNmWelvavoTests
    {
        [Fact]
        public void CallsThatFailBeforeReachingTheServerNameTheExceptionType()
        {
            KNmWelvavo gateway = new KNmWelvavo();
            COMException beforeSetAppserver = Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
            Assert.StartsWith("System.NullReferenceException", beforeSetAppserver.Message);
            COMException notAnArray = Assert.Throws<COMException>(() => gateway.AS_DataRequest("P", "texto"));
            Assert.StartsWith("System.InvalidCastException", notAnArray.Message);
        }
    }
}
