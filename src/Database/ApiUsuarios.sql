-- Tablas, datos iniciales y procedimientos de ApiUsuarios (base de datos ApiUsuarios).
CREATE TABLE tblrol (
    id_rol INT NOT NULL PRIMARY KEY,
    Nombre_Rol VARCHAR(50) NOT NULL
);
CREATE TABLE tbltransportadora (
    Id_Transportadora INT NOT NULL PRIMARY KEY,
    Nombre_Transportadora VARCHAR(100) NOT NULL,
    Fecha_Creacion DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE tblusuario (
    Email VARCHAR(100) NOT NULL PRIMARY KEY,
    Nombre VARCHAR(50),
    Apellido VARCHAR(50),
    Password VARCHAR(100) NOT NULL,
    Id_Rol INT NOT NULL REFERENCES tblrol (id_rol),
    Id_Transportadora INT REFERENCES tbltransportadora (Id_Transportadora),
    Placa VARCHAR(10),
    Proteccion_Datos BIT NOT NULL DEFAULT 0
);
INSERT INTO tblrol (id_rol, Nombre_Rol) VALUES (1, 'Administrador'), (2, 'Conductor'), (3, 'Cliente');
INSERT INTO tbltransportadora (Id_Transportadora, Nombre_Transportadora) VALUES (1, 'Transportes Andinos'), (2, 'Carga Express');
GO
CREATE PROCEDURE spUsuarioInsert @Nombre VARCHAR(50), @Apellido VARCHAR(50), @Email VARCHAR(100), @Password VARCHAR(100),
    @IdRol INT, @IdTransportadora INT, @Placa VARCHAR(10)
AS
INSERT INTO tblusuario (Nombre, Apellido, Email, Password, Id_Rol, Id_Transportadora, Placa)
VALUES (@Nombre, @Apellido, @Email, @Password, @IdRol, @IdTransportadora, @Placa);
GO
CREATE PROCEDURE spUsuarioSetPassword @Email VARCHAR(100), @OldPassword VARCHAR(100), @NewPassword VARCHAR(100)
AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblusuario WHERE Email = @Email AND Password = @OldPassword)
    THEN 'Contraseña actualizada' ELSE 'Email o contraseña incorrectos' END AS respuesta;
UPDATE tblusuario SET Password = @NewPassword WHERE Email = @Email AND Password = @OldPassword;
GO
CREATE PROCEDURE sp_retornar_rol @email VARCHAR(100)
AS
SELECT u.Email AS email, u.Id_Rol, r.Nombre_Rol FROM tblusuario u JOIN tblrol r ON r.id_rol = u.Id_Rol WHERE u.Email = @email;
GO
CREATE PROCEDURE sp_valida_proteccion_datos @Email VARCHAR(100)
AS
SELECT Proteccion_Datos AS respuesta FROM tblusuario WHERE Email = @Email;
GO
CREATE PROCEDURE sp_actualizar_proteccion_datos @Email VARCHAR(100)
AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblusuario WHERE Email = @Email)
    THEN 'Protección de datos activada' ELSE 'Usuario no encontrado' END AS respuesta;
UPDATE tblusuario SET Proteccion_Datos = 1 WHERE Email = @Email;
GO
