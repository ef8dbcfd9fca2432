/*
 * Writes fixture files for tests to open: motion projects (.mtnx), in a 2.0.0 form and in a 2.1.0
 * form that carries a skeleton, and a standalone skeleton file (.skn). Each is built by string
 * concatenation from the controller key, which selects the design name and the servo model.
 * Project produces the shared body of pages, flow, groups and bucket, and SkeletonContent produces
 * the joint tree, the skin and the gait used both in 2.1.0 projects and in .skn files.
 */
using System.IO;

/// <summary>Motion project files (.mtnx) for tests to open: the robot of a built-in design (two
/// servos, IDs 1 and 2, of the controller's servo model), two pages with steps, a flow using both,
/// a weight group and a bucket calling the flow.</summary>
public static class TestProjects
{
    /// <summary>
    /// These names match the Page, Flow, Group and Bucket names written by Project, so tests can
    /// look them up by these constants.
    /// </summary>
    public static readonly string[] Pages = { "stand", "wave" };
    public const string Flow = "greet";
    public const string Group = "arms";
    public const string Bucket = "show";

    /// <summary>The built-in design that comes with each controller (DesignDatabase, host).</summary>
    public static string DesignOf(string controllerKey)
    {
        // Any key other than OpenCM9.04, including CM-530, maps to Starter Arm.
        return controllerKey == "OpenCM9.04" ? "Mini Arm" : "Starter Arm";
    }

    public static string MotorOf(string controllerKey)
    {
        return controllerKey == "OpenCM9.04" ? "XL-320" : "AX-12A";
    }

    /// <summary>A version 2.0.0 project on the controller's built-in design ("CM-530", text
    /// protocol, or "OpenCM9.04", packet protocol).</summary>
    public static string Write(string path, string controllerKey = "CM-530")
    {
        // A 2.0.0 project passes an empty skeleton, so its DesignRoot holds only the joint list.
        File.WriteAllText(path, Project("2.0.0", DesignOf(controllerKey), controllerKey, string.Empty, MotorOf(controllerKey)));
        return path;
    }

    /// <summary>A version 2.1.0 project: it carries its robot's skeleton (Skeleton's robot).</summary>
    public static string WriteWithSkeleton(string path, string controllerKey = "CM-530")
    {
        // In 2.1.0 the DesignRoot carries SkeletonName and the skeleton content ahead of the joint
        // list.
        File.WriteAllText(path, Project("2.1.0", SkeletonName, controllerKey, SkeletonContent(MotorOf(controllerKey)), MotorOf(controllerKey)));
        return path;
    }

    public const string SkeletonName = "Two Joint Arm";

    /// <summary>A skeleton file (.skn): two servos of the controller's model, ID 2 hanging on
    /// ID 1's horn, a frame under them (the gait's support point), no picture.</summary>
    public static string WriteSkeleton(string path, string controllerKey = "CM-530")
    {
        // DesignRoot wraps the same content that a 2.1.0 project embeds, so a .skn file and a
        // project describe the same robot.
        File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n"
            + "<DesignRoot name=\"" + SkeletonName + "\" controller=\"" + controllerKey + "\">\n"
            + SkeletonContent(MotorOf(controllerKey)) + "</DesignRoot>\n");
        return path;
    }

    static string SkeletonContent(string motor)
    {
        // The skin frame's parent, 255, is the hierarchy root's id. Its guid, 3, is also the
        // gait's only point.
        return "    <image></image>\n"
            + "    <hierarchy key=\"Root\" id=\"255\">\n"
            + "      <joint id=\"1\" mirror=\"2\" parent=\"255\" bodyOrhorn=\"True\" fixed=\"True\" value0=\"512\" value1=\"512\">\n"
            + "        <body key=\"" + motor + "\" pos=\"0,0,0\" rot=\"0,0,0,1\" />\n"
            + "        <horn key=\"\" pos=\"0,0,0\" rot=\"0,0,0,1\" />\n"
            + "      </joint>\n"
            + "      <joint id=\"2\" mirror=\"1\" parent=\"1\" bodyOrhorn=\"False\" fixed=\"True\" value0=\"512\" value1=\"512\">\n"
            + "        <body key=\"" + motor + "\" pos=\"0,0,0\" rot=\"0,0,0,1\" />\n"
            + "        <horn key=\"\" pos=\"0,4,0\" rot=\"0,0,0,1\" />\n"
            + "      </joint>\n"
            + "    </hierarchy>\n"
            + "    <skin count=\"1\">\n"
            + "      <object type=\"part\" category=\"Frame\" key=\"F3\" guid=\"3\" bodyOrhorn=\"True\" parent=\"255\" pos=\"0,-2,0\" rot=\"0,0,0,1\" />\n"
            + "    </skin>\n"
            + "    <gait><point guid=\"3\" /></gait>\n";
    }

    static string Project(string version, string design, string controller, string skeleton, string motor)
    {
        // Every pose, softness and weight list has two values, the same count as the skeleton's
        // joints. The bucket's callFlow names the greet flow, which runs the stand and wave pages.
        return "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\n"
            + "<Root version=\"" + version + "\">\n"
            + "  <DesignRoot name=\"" + design + "\" controller=\"" + controller + "\">\n" + skeleton
            + "    <skeleton>\n"
            + "      <joint motor=\"" + motor + "\" id=\"1\" enable=\"True\" id2=\"1\" mirror=\"2\" />\n"
            + "      <joint motor=\"" + motor + "\" id=\"2\" enable=\"True\" id2=\"2\" mirror=\"1\" />\n"
            + "    </skeleton>\n"
            + "  </DesignRoot>\n"
            + "  <FlowRoot>\n"
            + "    <Flow name=\"greet\" return=\"-1\"><units>\n"
            + "      <unit main=\"stand\" mainSpeed=\"1\" loop=\"1\" exit=\"\" exitSpeed=\"1\" callSite=\"False\" />\n"
            + "      <unit main=\"wave\" mainSpeed=\"1.5\" loop=\"2\" exit=\"stand\" exitSpeed=\"1\" callSite=\"False\" />\n"
            + "    </units></Flow>\n"
            + "  </FlowRoot>\n"
            + "  <PageRoot>\n"
            + "    <Page name=\"stand\"><param compileSize=\"1\" acceleration=\"32\" softness=\"5 5\" /><steps>\n"
            + "      <step frame=\"0\" pose=\"0 0\" />\n"
            + "      <step frame=\"60\" pose=\"10 -10\" />\n"
            + "    </steps></Page>\n"
            + "    <Page name=\"wave\"><param compileSize=\"1\" acceleration=\"32\" softness=\"5 6\" /><steps>\n"
            + "      <step frame=\"0\" pose=\"0 0\" />\n"
            + "      <step frame=\"40\" pose=\"45 -45\" />\n"
            + "      <step frame=\"80\" pose=\"-30 30\" />\n"
            + "    </steps></Page>\n"
            + "  </PageRoot>\n"
            + "  <GroupRoot>\n"
            + "    <Group name=\"None\"><param weights=\"0 0\" /></Group>\n"
            + "    <Group name=\"All\"><param weights=\"1 1\" /></Group>\n"
            + "    <Group name=\"arms\"><param weights=\"1 0.5\" /></Group>\n"
            + "  </GroupRoot>\n"
            + "  <BucketRoot>\n"
            + "    <Bucket name=\"show\"><callFlows><callFlow callIndex=\"1\" subIndex=\"0\" exitIndex=\"2\" flow=\"greet\" /></callFlows></Bucket>\n"
            + "  </BucketRoot>\n"
            + "</Root>\n";
    }
}
