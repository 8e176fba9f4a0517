using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Utils.Json;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class DataIndexTests
    {
        [Fact]
        public void DataIndexLooksUpItemsByStatementId()
        {
            var index = CoreJsonConverter.DeserializeObject<DataIndex>(@"{""R"":{""group_statements"":{
                ""g1"":{""items"":[{""statement_id"":""s1"",""parameter_a"":1.5,""parameter_b"":-0.5,""unscore_flag"":9}]},
                ""g2"":[{""statement_id"":""s2"",""unscore_flag"":1}]}}}");

            var item = index["R"].GetItemIndexByStatementId("s1");
            Assert.Equal(1.5, item.ParameterA);
            Assert.Equal(UnscoreFlagType.Unscored, item.UnscoreFlag);
            Assert.Equal("g2", index["R"].GetGroupStatementIdByStatementId("s2"));
            Assert.Null(index["R"].GetItemIndexByStatementId("s3"));
        }
    }
}
