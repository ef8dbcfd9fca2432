using System.Collections.Generic;
using System.IO;
using Xunit;

public class MotionXmlTests
{
    [Fact]
    public void SavedProjectOpensAgainWithItsPagesAndFlows()
    {
        Motion2 data = new Motion2();
        data.designKey = "Test Robot";
        data.controllerKey = "CM-530";
        data.jointData.Add(new Motion2.Joint(1, 1, "AX-12A", true, 2));
        data.jointData.Add(new Motion2.Joint(2, 2, "AX-12A", false, 1));

        Motion2.Page page = new Motion2.Page("walk", data.jointData.Count);
        page.parameter.accelerationLevel = 3;
        Motion2.Step step = new Motion2.Step();
        step.frame = 25;
        step.pose = new Motion2.Pose(new float[] { 12.5f, -30f });
        page.stepList.Add(step);
        data.pageData.Add(page);

        Motion2.Flow flow = new Motion2.Flow();
        flow.name = "go";
        flow.returnIndex = 0;
        Motion2.FlowUnit unit = new Motion2.FlowUnit();
        unit.main = page;
        unit.mainSpeed = 1.5f;
        unit.loop = 2;
        flow.unitList.Add(unit);
        data.flowData.Add(flow);

        string path = Path.Combine(Path.GetTempPath(), "motionxml-" + System.Guid.NewGuid() + ".mtnx");
        try {
            Assert.True(MotionXml.Save(data, path), MotionXml.exceptionMessage);
            Motion2 back = MotionXml.Load(path);

            Assert.Equal("Test Robot", back.designKey);
            Assert.Equal(2, back.jointData.Count);
            Assert.False(back.jointData[1].enable);
            Assert.Equal(2, back.jointData[0].mirrorID);
            Motion2.Page p = Assert.Single(back.pageData);
            Assert.Equal("walk", p.name);
            Assert.Equal(3, p.parameter.accelerationLevel);
            Motion2.Step s = Assert.Single(p.stepList);
            Assert.Equal(25, s.frame);
            Assert.Equal(12.5f, s.pose.angleList[0]);
            Assert.Equal(-30f, s.pose.angleList[1]);
            Motion2.Flow f = Assert.Single(back.flowData);
            Assert.Equal("go", f.name);
            Motion2.FlowUnit u = Assert.Single(f.unitList);
            Assert.Same(p, u.main);
            Assert.Equal(1.5f, u.mainSpeed);
            Assert.Equal(2, u.loop);
        } finally {
            File.Delete(path);
        }
    }
}
