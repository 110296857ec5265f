/*
 * Request body carrying three GUID lists, of application, right and role ids, with no logic of its
 * own.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.Framework.ApiUtils.Controllers;

public class UpdateSystemRightRoleMapAppsRequest
{
    public List<Guid> ListApplicationId { get; set; }
    public List<Guid> ListRightId { get; set; }
    public List<Guid> ListRoleId { get; set; }
}
