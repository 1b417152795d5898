namespace jalridex.mdss.eventbus.common; public class UserInfo { }
