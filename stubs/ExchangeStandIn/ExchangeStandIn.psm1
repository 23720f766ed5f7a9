# Exchange stand-in: the Exchange management cmdlets that the Exchange sensor (008) calls, working
# over a small data file (exchange.json beside this module, or the file named by
# $env:EXCHANGE_STANDIN_DATA). Loaded into a local runspace by the launcher (Program.cs) in place of
# the remote Exchange shell. Not Exchange: only the cmdlets, parameters and properties 008 uses.

$script:DataPath = if ($env:EXCHANGE_STANDIN_DATA) { $env:EXCHANGE_STANDIN_DATA } else { Join-Path $PSScriptRoot 'exchange.json' }
$script:Inv = [cultureinfo]::InvariantCulture

function Read-StandInData {
    $data = [System.IO.File]::ReadAllText($script:DataPath) | ConvertFrom-Json
    # The launcher hands in the credential the sensor built; the server accepts only its account.
    if ($null -eq $global:StandInLogon -or $global:StandInLogon[0] -ne $data.Account.User -or $global:StandInLogon[1] -ne $data.Account.Password) {
        throw "Access is denied: logon failure for user '$($global:StandInLogon[0])'"
    }
    $data
}

function Write-NotFound($Identity) {
    Write-Error "The operation couldn't be performed because object '$Identity' couldn't be found."
}

function Format-ByteSize($bytes) {
    if ($null -eq $bytes) { return $null }
    $units = 'B', 'KB', 'MB', 'GB', 'TB'
    $value = [double]$bytes; $i = 0
    while ($value -ge 1024 -and $i -lt 4) { $value /= 1024; $i++ }
    '{0} {1} ({2} bytes)' -f $value.ToString('0.#', $script:Inv), $units[$i], ([long]$bytes).ToString('N0', $script:Inv)
}

function ConvertTo-Time($value) {
    if ($null -eq $value -or $value -is [datetime]) { return $value }
    [datetime]::Parse($value, $script:Inv)
}

function Test-Server($serverName, $data, $wanted) {
    if (-not $wanted) { return $true }
    $server = $data.Servers | Where-Object Name -eq $serverName
    $wanted -eq $serverName -or ($server -and $wanted -eq $server.Fqdn)
}

function Get-ExchangeServer {
    [CmdletBinding()] param([string]$Identity)
    $data = Read-StandInData
    $found = @($data.Servers | Where-Object { -not $Identity -or $_.Name -eq $Identity -or $_.Fqdn -eq $Identity })
    if ($Identity -and $found.Count -eq 0) { Write-NotFound $Identity }
    foreach ($s in $found) {
        [pscustomobject]@{
            Name = $s.Name; Fqdn = $s.Fqdn; AdminDisplayVersion = $s.AdminDisplayVersion
            IsE14OrLater = [bool]$s.IsE14OrLater; IsE15OrLater = [bool]$s.IsE15OrLater
            IsHubTransportServer = [bool]$s.IsHubTransportServer; IsEdgeServer = [bool]$s.IsEdgeServer; IsClientAccessServer = [bool]$s.IsClientAccessServer
        }
    }
}

function ConvertTo-DatabaseObject($db, [bool]$status, [bool]$mailbox) {
    $o = [ordered]@{
        Name = $db.Name; Guid = [guid]$db.Guid; Server = $db.Server; ReplicationType = $db.ReplicationType
        CircularLoggingEnabled = [bool]$db.CircularLoggingEnabled
        Mounted = $null; DatabaseSize = $null; AvailableNewMailboxSpace = $null; BackupInProgress = $null
        LastFullBackup = $null; LastIncrementalBackup = $null
    }
    if ($status) {
        $o.Mounted = [bool]$db.Mounted; $o.DatabaseSize = Format-ByteSize $db.DatabaseSize
        $o.AvailableNewMailboxSpace = Format-ByteSize $db.AvailableNewMailboxSpace; $o.BackupInProgress = [bool]$db.BackupInProgress
        $o.LastFullBackup = ConvertTo-Time $db.LastFullBackup; $o.LastIncrementalBackup = ConvertTo-Time $db.LastIncrementalBackup
    }
    if ($mailbox) {
        # As the remote shell hands it over: a list of "[SERVER, preference]" texts.
        $list = [System.Collections.ArrayList]::new()
        foreach ($p in $db.ActivationPreference) { [void]$list.Add("[$($p[0]), $($p[1])]") }
        $o.ActivationPreference = [psobject]::AsPSObject($list)
    }
    [pscustomobject]$o
}

function Find-Database($list, $Identity, $Server, $data) {
    $list | Where-Object { (-not $Identity -or $_.Name -eq $Identity -or $_.Guid -eq $Identity) -and (Test-Server $_.Server $data $Server) }
}

function Get-MailboxDatabase {
    [CmdletBinding()] param([string]$Identity, [string]$Server, [switch]$Status)
    $data = Read-StandInData
    $found = @(Find-Database $data.MailboxDatabases $Identity $Server $data)
    if ($Identity -and $found.Count -eq 0) { Write-NotFound $Identity }
    foreach ($db in $found) { ConvertTo-DatabaseObject $db $Status $true }
}

function Get-PublicFolderDatabase {
    [CmdletBinding()] param([string]$Identity, [string]$Server, [switch]$Status)
    $data = Read-StandInData
    $found = @(Find-Database $data.PublicFolderDatabases $Identity $Server $data)
    if ($Identity -and $found.Count -eq 0) { Write-NotFound $Identity }
    foreach ($db in $found) { ConvertTo-DatabaseObject $db $Status $false }
}

function Mount-Database {
    [CmdletBinding()] param([Parameter(Mandatory)][string]$Identity)
    $data = Read-StandInData
    $db = @(Find-Database (@($data.MailboxDatabases) + @($data.PublicFolderDatabases)) $Identity $null $data)
    if ($db.Count -eq 0) { Write-NotFound $Identity; return }
    $db[0].Mounted = $true
    [System.IO.File]::WriteAllText($script:DataPath, ($data | ConvertTo-Json -Depth 10))
}

function Get-MailboxDatabaseCopyStatus {
    [CmdletBinding()] param([string]$Identity)
    $data = Read-StandInData
    foreach ($c in $data.DatabaseCopies) {
        $name = "$($c.Database)\$($c.Server)"
        $fqdn = "$($c.Database)\$(($data.Servers | Where-Object Name -eq $c.Server).Fqdn)"
        if ($Identity -and $Identity -ne $name -and $Identity -ne $fqdn) { continue }
        $active = $data.DatabaseCopies | Where-Object { $_.Database -eq $c.Database -and $_.ActiveCopy } | Select-Object -First 1
        $o = [ordered]@{
            Name = $name; DatabaseName = $c.Database; MailboxServer = $c.Server; Status = $c.Status
            ActiveCopy = [bool]$c.ActiveCopy; ActiveDatabaseCopy = "$($active.Server)".ToLowerInvariant()
            ActivationSuspended = [bool]$c.ActivationSuspended; ContentIndexState = $c.ContentIndexState
            ContentIndexErrorMessage = $c.ContentIndexErrorMessage; CopyQueueLength = [long]$c.CopyQueueLength
            ReplayQueueLength = [long]$c.ReplayQueueLength; LastInspectedLogTime = ConvertTo-Time $c.LastInspectedLogTime
        }
        if ($null -ne $c.ActivationPreference) { $o.ActivationPreference = [int]$c.ActivationPreference }
        [pscustomobject]$o
    }
}

function Get-MailboxStatistics {
    [CmdletBinding()] param([string]$Identity, [string]$Server)
    $data = Read-StandInData
    $found = @($data.Mailboxes | Where-Object {
            $db = $_.Database
            (-not $Identity -or $_.MapiIdentity -eq $Identity -or $_.DisplayName -eq $Identity) -and
            (-not $Server -or ($data.MailboxDatabases | Where-Object { $_.Name -eq $db -and (Test-Server $_.Server $data $Server) }))
        })
    if ($Identity -and $found.Count -eq 0) { Write-NotFound $Identity }
    foreach ($m in $found) {
        [pscustomobject]@{
            DisplayName = $m.DisplayName; MapiIdentity = $m.MapiIdentity; Database = $m.Database
            ItemCount = [long]$m.ItemCount; TotalItemSize = Format-ByteSize $m.TotalItemSize
            DeletedItemCount = [long]$m.DeletedItemCount; TotalDeletedItemSize = Format-ByteSize $m.TotalDeletedItemSize
            LastLogonTime = ConvertTo-Time $m.LastLogonTime
        }
    }
}

function Get-PublicFolder {
    [CmdletBinding()] param([string]$Identity = '\', [switch]$Recurse)
    $data = Read-StandInData
    $prefix = $Identity.TrimEnd('\') + '\'
    foreach ($f in $data.PublicFolders) {
        if ($f.Identity -eq $Identity -or ($Recurse -and $f.Identity.StartsWith($prefix))) {
            [pscustomobject]@{ Name = $f.Name; Identity = $f.Identity; EntryID = $f.EntryID }
        }
    }
}

function Get-PublicFolderStatistics {
    [CmdletBinding()] param([string]$Identity)
    $data = Read-StandInData
    $found = @($data.PublicFolders | Where-Object { -not $Identity -or $_.EntryID -eq $Identity -or $_.Identity -eq $Identity })
    if ($Identity -and $found.Count -eq 0) { Write-NotFound $Identity }
    foreach ($f in $found) {
        [pscustomobject]@{
            Name = $f.Name; FolderPath = $f.Identity; EntryID = $f.EntryID
            ItemCount = [long]$f.ItemCount; TotalItemSize = Format-ByteSize $f.TotalItemSize
            DeletedItemCount = [long]$f.DeletedItemCount; TotalDeletedItemSize = Format-ByteSize $f.TotalDeletedItemSize
            LastModificationTime = ConvertTo-Time $f.LastModificationTime
        }
    }
}

function Get-Queue {
    [CmdletBinding()] param()
    $data = Read-StandInData
    foreach ($q in $data.Queues) {
        [pscustomobject]@{ Identity = $q.Identity; Status = $q.Status; MessageCount = [int]$q.MessageCount }
    }
}

Export-ModuleMember -Function Get-ExchangeServer, Get-MailboxDatabase, Get-PublicFolderDatabase, Mount-Database,
    Get-MailboxDatabaseCopyStatus, Get-MailboxStatistics, Get-PublicFolder, Get-PublicFolderStatistics, Get-Queue
